/*
 * Wraps one NifData settings record together with where it came from (file, in-app memory or
 * camera), its file path, a version number and a Guid, and implements IStoreData through Version
 * and Id. An instance is built empty, or from bytes that NifData.Deserialize must accept; failed
 * parsing leaves the validity flags false and the location Unknown. Whenever bytes are parsed,
 * CheckReadOnlyData recomputes isNotFtpData. SaveToFile writes a fixed header followed by the
 * serialized bytes and records the path, which InvalidatePath and ResaveFile then use. Description
 * combines a location line with the NifData's own text.
 */
using System;
using System.IO;
using System.Text;
using DotnetEdsNIFParse;

namespace ENST
{
    /// <summary>
    /// Each instance gets a fresh Guid and the current VERSION_SETTING_DATA value at construction,
    /// whichever constructor runs.
    /// </summary>
    [Serializable]
    public class SettingData : IStoreData
    {
        /// <summary>
        /// フィールド
        /// </summary>
        NifData data;// NIFデータ

        string path;// ファイルパス
        DataLocation location; // データの場所
        /// <summary>
        /// True only after a successful byte-array constructor that was given a path, or after a
        /// successful SaveToFile. InvalidatePath clears it.
        /// </summary>
        bool isValidPath; // ファイルが有効かどうか
        public bool isNotFtpData;// FTPをモードとしていないサイトが含まれているかどうか
        /// <summary>
        /// Defaults to false. It is set true only by the empty constructor, by Init, and by the
        /// byte constructors once parsing succeeds.
        /// </summary>
        public bool isValidData;
        /// <summary>
        /// Copied from the static VERSION_SETTING_DATA when the object is created, so later changes
        /// to that static affect only objects created afterwards.
        /// </summary>
        int version = SettingData.VERSION_SETTING_DATA;// データのバージョン
        Guid id = Guid.NewGuid();// データの識別子

        /// <summary>
        /// 空のオブジェクトを用意するためのコンストラクタ
        /// </summary>
        public SettingData()
        {
            // Path stays null and isValidPath false, so Description shows the in-app location with
            // no file line.
            this.data = new NifData();
            this.location = DataLocation.Memory;
            this.isValidData = true;
        }

        /// <summary>
        /// 既存のデータからオブジェクトを構築(ファイルパス指定ありの場合)
        /// </summary>
        /// <param name="inData">既存のデータ</param>
        /// <param name="inPath">ファイルパス</param>
        public SettingData(byte[] inData, string inPath)
        {
            this.data = new NifData();
            DotnetEdsNIFParse.NIFParseWrap.ErrorCode ret = this.data.Deserialize(inData);
            // On a parse failure the constructor stops here. Location stays Unknown, path stays
            // null and both validity flags stay false, while data still holds the NifData that
            // Deserialize was called on.
            if (ret != DotnetEdsNIFParse.NIFParseWrap.ErrorCode.EDS_ERR_OK)
            {
                System.Console.Write("Error: Deserialize Error: ");
                System.Console.WriteLine(ret.ToString());
                return;
            }
            this.location = DataLocation.File;
            // Must run after parsing, because it reads the parsed ActsBox entries.
            CheckReadOnlyData();
            this.path = inPath;
            this.isValidPath = true;
            this.isValidData = true;
        }

        /// <summary>
        /// 既存のデータからオブジェクトを構築(ファイルパス指定なしの場合)
        /// </summary>
        /// <param name="inData"></param>
        public SettingData(byte[] inData)
        {
            this.data = new NifData();
            DotnetEdsNIFParse.NIFParseWrap.ErrorCode ret = this.data.Deserialize(inData);
            if (ret != DotnetEdsNIFParse.NIFParseWrap.ErrorCode.EDS_ERR_OK)
            {
                System.Console.Write("Error: Deserialize Error: ");
                System.Console.WriteLine(ret.ToString());
                return;
            }
            // Without a path, the parsed bytes are tagged with the Camera location and isValidPath
            // stays false.
            this.location = DataLocation.Camera;
            CheckReadOnlyData();
            this.isValidData = true;
        }

        /// <summary>
        /// カメラから読み出したデータを受け取るために空のデータに戻す
        /// </summary>
        public void Init()
        {
            // Replaces the data with an empty NifData and tags it Camera. Path, isValidPath,
            // isNotFtpData and id keep their earlier values.
            this.data = new NifData();
            this.location = DataLocation.Camera;
            this.isValidData = true;
        }

        /// <summary>
        /// 新しい識別子を割り当てる
        /// </summary>
        public void init_ID()
        {
            this.id = Guid.NewGuid();
        }

        /// <summary>
        /// IStoreDataの実装
        /// </summary>
        public int Version
        {
            get { return this.version; }
            set { this.version = value; }
        }

        /// <summary>
        /// IStoreDataの実装
        /// </summary>
        public Guid Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>
        /// FTPモード以外のサイトが含まれているかどうかを調べる
        /// </summary>
        private void CheckReadOnlyData()
        {
            // Starts false, so an empty ActsBox list yields false. Any single entry whose mode is
            // not FTP sets it true, and later entries never reset it.
            this.isNotFtpData = false;

            foreach (ActsBox actsBox in NifData.Data.Nset.ActsBox)
            {
                if(actsBox.Mode != NIFParseWrap.NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_FTP)
                {
                    isNotFtpData = true;
                }
            }
        }

        /// <summary>
        /// パスを無効化する(Resaveが必要)
        /// </summary>
        public void InvalidatePath()
        {
            // Only the flag changes. Path and location are kept, so Description still shows the
            // path, with the invalid marker, until SaveToFile succeeds again.
            this.isValidPath = false;
        }

        /// <summary>
        /// ファイルへの保存
        /// </summary>
        /// <param name="inPath">指定先パス</param>
        /// <returns>成功:0  失敗:負</returns>
        public int SaveToFile(string inPath)
        {
            // Stays -1 if the file cannot be opened, becomes 0 once it is created, and is -1 again if
            // a write fails.
            int ret = -1;
            FileStream fs;

            try
            {
                // FileMode.Create makes a new file or truncates an existing one before anything is
                // written.
                using (fs = new FileStream(inPath, System.IO.FileMode.Create))
                {
                    ret = 0;

                    // 先頭に24バイトのヘッダを付加
                    int headSize = 24;
                    // These bytes are written exactly as listed, ahead of the serialized data, so
                    // a saved file is 24 bytes longer than Binary.
                    byte[] head = { 0xe3, 0x07, 0, 0, 0x03, 0, 0, 0,
                        0x07, 0, 0, 0, 0x0d, 0, 0, 0, 0x13, 0, 0, 0, 0x31, 0, 0, 0 };

                    // headの書き込み
                    fs.Write(head, 0, headSize);

                    //bytesの書き込み
                    fs.Write(this.Binary, 0, this.Binary.Length);

                    // Path, validity and the File location are updated only after both writes
                    // succeed. On an exception they keep their earlier values.
                    this.path = inPath;
                    this.isValidPath = true;
                    this.location = DataLocation.File;
                    
                }
            }
            catch(Exception e)
            {
                System.Console.WriteLine(e.ToString());
                ret = -1;
            }

            return ret;
        }

        public void ResaveFile()
        {
            // Uses the stored path. If no path was ever set, the FileStream constructor throws on
            // null, SaveToFile returns -1, and that status is not passed on to the caller.
            SaveToFile(this.path);
        }

        /// <summary>
        /// プロパティ
        /// </summary>
        public string Path
        {
            get { return this.path; }
        }
        public NifData NifData
        {
            get { return this.data; }
            set { this.data = value; }
        }
        public string Name
        {
            get { return this.data.Name; }
            set
            {
                // A null name is ignored, leaving the current name in place.
                if (value == null) return;
                this.data.Name = value;
            }
        }
        public string Name_ForDisp
        {
            get {
                // Guards against a NifData that was set to null through the NifData property.
                if (this.data == null)
                {
                    return "";
                }
                return data.Name_forDisp; 
            }
        }

        private string GetActsModeStr()
        {
            string str = "";
            // Each level is checked in order, so a missing level or an empty ActsBox list gives an
            // empty string. When there are several entries, only the first entry's mode is shown.
            if (this.NifData != null
                && this.NifData.Data != null
                && this.NifData.Data.Nset != null
                && this.NifData.Data.Nset.ActsBox != null
                && this.NifData.Data.Nset.ActsBox.Count >= 1)
            {
                str = NetworkCommunication.ModeString(this.NifData.Data.Nset.ActsBox[0].Mode);
            }
            return str;
        }

        private string GetNwstIFStr()
        {
            string str = "";
            // Returns an empty string when the data or its Nset is missing; otherwise it formats
            // the Nset's Smtd value.
            if (this.NifData != null
                && this.NifData.Data != null
                && this.NifData.Data.Nset != null)
            {
                str = NetworkInterface.NetworkIFString(this.NifData.Data.Nset.Smtd);
            }
            return str;
        }
        public byte[] Binary
        {
            get { return this.data.SerializedData; }
            set
            {
                // Setting new bytes reparses them and recomputes isNotFtpData. Location, path, id
                // and isValidData are left unchanged.
                this.data.Deserialize(value);
                CheckReadOnlyData();
            }
        }
        public DataLocation Location
        {
            get { return this.location; }
        }

        /// <summary>
        /// データの詳しい記述
        /// </summary>
        public string Description
        {
            get
            {
                StringBuilder str = new StringBuilder();
                // For a file record, the first line pairs the location label with the file label,
                // adding the invalid marker in parentheses when isValidPath is false. The second
                // line pairs the file label with the stored path.
                if (location == DataLocation.File)
                {
                    if (this.isValidPath)
                    {
                        str.Append(Resources.SettingData_Label_DataLocation + "：" + Resources.SettingData_Label_DataLocation_File);
                    }
                    else
                    {
                        str.Append(Resources.SettingData_Label_DataLocation + "：" + Resources.SettingData_Label_DataLocation_File + "(" + Resources.COMMON_Picker_Choise_Invalid + ")");
                    }
                    str.Append("\n");
                    str.Append(Resources.SettingData_Label_DataLocation_File + "：" + this.path);
                }
                else if (location == DataLocation.Memory)
                {
                    str.Append(Resources.SettingData_Label_DataLocation + "：" + Resources.SettingData_Label_DataLocation_Memory);
                }
                else
                {
                    // Any location other than File and Memory, including Unknown, is described as
                    // Camera.
                    str.Append(Resources.SettingData_Label_DataLocation + "：" + Resources.SettingData_Label_DataLocation_Camera);
                }
                str.Append("\n");
                str.Append(this.data.Description);
                return str.ToString();
            }
        }

        /// <summary>
        /// タグの記述だけを返す
        /// </summary>
        public string DescriptionTag
        {
            get
            {
                // Emptiness is read from the shared DataManager store rather than from this
                // object, so every record returns an empty string while that store reports no
                // data.
                if (DataManager.Instance.SettingDataStore.IsDataEmpty)
                {
                    return "";
                }

                return this.data.DescriptionTag;
            }
        }

        /// <summary>
        /// データの記述だけを返す
        /// </summary>
        public string DescriptionData
        {
            get
            {
                // Uses the same store-wide emptiness check as DescriptionTag.
                if (DataManager.Instance.SettingDataStore.IsDataEmpty)
                {
                    return "";
                }

                return this.data.DescriptionData;
            }
        }


        /// <summary>
        /// 表示用のデータボックスを準備する
        /// </summary>
        public void Select()
        {
            // Delegates to NifData.PrepareDataBox; no field of this class changes.
            this.data.PrepareDataBox();
        }

        // データの場所を識別するための列挙型
        public enum DataLocation
        {
            /// <summary>
            /// Unknown is the enum's default value, and a failed byte-array constructor leaves it
            /// in place.
            /// </summary>
            Unknown = 0,
            File = 1, // ローカルファイル
            Memory = 2, // アプリ内データベース
            Camera = 3, // カメラ上のファイル
        };

        /// <summary>
        /// Static and writable; each new instance copies it into version at construction.
        /// </summary>
        public static int VERSION_SETTING_DATA = 1;  // データのバージョンを識別するための数字
    }
}
