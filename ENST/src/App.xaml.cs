/*
 * Starts the application: on macOS it applies the device culture, then it initializes the camera
 * SDK and the NIFParse crypto module, loads three encrypted XML stores into DataManager, and shows
 * the top page in a navigation stack. Each store file (settings, Nwst, Acts) is read by
 * RestoreOne, which decrypts either the v2 container format or the older v1 format, checks the XML
 * version, deserializes an array and appends it to the store, then rewrites v1 files as v2.
 * TerminateApp shuts the modules down and, unless a stored file carried a newer version than the
 * program knows, writes each store back as v2 through SaveOne. The static unreadFiles set links
 * the two paths: a file that existed but failed to load is not overwritten at exit.
 */
namespace ENST
{
    using System;
    using System.IO;
    using System.Xml.Linq;

    public partial class App : Application
    {
        /// <summary>
        /// Holds the error object returned when the constructor initializes EOSCore.
        /// </summary>
        private com.canon.eos.EOSError err;

        /// <summary>
        /// The order of steps matters: the SDK and the NIFParse module are initialized before
        /// RestoreData, whose v1 path asks NIFParseWrap for the AES key, and the top page is
        /// constructed only after the stores have been filled.
        /// </summary>
        public App()
        {
            InitializeComponent();

            Console.WriteLine("--- TargetPlatform Check ---");
            var platform = DeviceInfo.Current.Platform;
            Console.WriteLine(platform.ToString());
            // Culture setup runs only on macOS; on other platforms ENST.Resources.Culture is not
            // assigned and the thread locale is left unchanged.
            if (platform.Equals(DevicePlatform.macOS))
            {
                //Set Culture
                //NOTE : Wanna use local string resource in XML & Binding
                var ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                ENST.Resources.Culture = ci; // set the RESX
                DependencyService.Get<ILocalize>().SetLocale(ci); // set the Thread for locale-aware methods
            }

            //EDSDK初期化
            err = com.canon.eos.EOSCore.getInstance().initialize();
            //DPP ERRDC　暗号化モジュールの初期化
            DotnetEdsNIFParse.NIFParseUtil.ErrorDetailToString(DotnetEdsNIFParse.NIFParseWrap.ErrorCode.EDS_ERR_OK);
            DotnetEdsNIFParse.NIFParseWrap.EdsCfpInitialize();

            //CryptFileへのデータ読み込み
            RestoreData();

            //初期表示画面の設定
            MainPage = new NavigationPage(new ENST.Top.TopMainPage());


        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        /// <summary>
        /// Static, and it touches only static state, so it can be called without an App instance;
        /// the SDK and crypto module are terminated and the three stores cancelled before anything
        /// is saved.
        /// </summary>
        public static void TerminateApp()
        {
            //Release resource.
            //EDSDK終了
            com.canon.eos.EOSCore.getInstance().terminate();
            //DPP ERRDC　暗号化モジュールの終了
            DotnetEdsNIFParse.NIFParseWrap.EdsCfpTerminate();
            DataManager.Instance.SettingDataStore.Cancel();
            DataManager.Instance.ActsBoxDataStore.Cancel();
            DataManager.Instance.NwstBoxDataStore.Cancel();

            //CryptFileへのデータ書き込み
            if (DataManager.Instance.initializeDataError.ErrorCode == ENSTError.ERROR_CODE.ENST_ERROR_APP_REQUIRE_UPDATE)
            {
                //アプリバーション更新エラー時は書き戻しを行わない
            }
            else
            {
                // Reached unless a version check set ENST_ERROR_APP_REQUIRE_UPDATE; in that case
                // none of the three files is written, so data in a newer format stays untouched on
                // disk. Even here, files still listed in unreadFiles are skipped by SaveOne.
                SaveData();
            }
        }

        /// <summary>
        /// Files that exist but could not be read at start; SaveData leaves them as they are.
        /// </summary>
        private static readonly HashSet<string> unreadFiles = new HashSet<string>();

        private void RestoreData()
        {
            // Each file has its own catch, so an exception in SettingData does not skip NwstData
            // and ActsData, and anything already added to a store stays there.
            FileManager fileManager = new FileManager();
            string appDataPath = fileManager.GetUserDataPath();
            try
            {
                // SettingData
                RestoreOne(
                    appDataPath + "SettingData.bin",
                    Security.BinFileKind.SettingData,
                    CheckXMLVersionForSetting,
                    typeof(SettingData[]),
                    obj =>
                    {
                        // The cast matches the typeof(SettingData[]) passed above; items are
                        // appended to whatever the store already holds, not swapped in.
                        foreach (SettingData settingData in (SettingData[])obj)
                            DataManager.Instance.SettingDataStore.DataList.Add(settingData);
                    });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            try
            {
                // NwstBox
                RestoreOne(
                    appDataPath + "NwstData.bin",
                    Security.BinFileKind.NwstData,
                    CheckXMLVersionForNwst,
                    typeof(NwstBox[]),
                    obj =>
                    {
                        foreach (NwstBox nwstBox in (NwstBox[])obj)
                            DataManager.Instance.NwstBoxDataStore.DataList.Add(nwstBox);
                    });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            try
            {
                // ActsBox
                RestoreOne(
                    appDataPath + "ActsData.bin",
                    Security.BinFileKind.ActsData,
                    CheckXMLVersionForActs,
                    typeof(ActsBox[]),
                    obj =>
                    {
                        foreach (ActsBox actsBox in (ActsBox[])obj)
                            DataManager.Instance.ActsBoxDataStore.DataList.Add(actsBox);
                    });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        // 1ファイル分の復号 + バージョンチェック + Deserialize + 適用。
        // v2 判定・暗号化は Security パッケージへ委譲。
        private static void RestoreOne(
            string path,
            Security.BinFileKind kind,
            Action<Stream> versionCheck,
            Type deserializeType,
            Action<object> apply)
        {
            // A missing file is not an error: the store stays empty and the path is never added to
            // unreadFiles, so SaveOne creates the file at exit.
            if (!File.Exists(path)) return;
            // Taken off the list once the file has been read and applied.
            unreadFiles.Add(path);

            byte[] fileBytes = File.ReadAllBytes(path);

            bool wasV1 = false;
            byte[] plaintext;

            // The raw bytes decide the format; anything not recognized as a v2 container is
            // treated as v1.
            if (Security.BinEncryption.IsV2Container(fileBytes))
            {
                // v2 → Security パッケージで復号
                plaintext = System.Threading.Tasks.Task.Run(async () =>
                    await Security.BinEncryption.DecryptAsync(kind, fileBytes).ConfigureAwait(false))
                    .GetAwaiter().GetResult();
            }
            else
            {
                // v1 → NIFParse から取得した AESKey で復号
                DotnetEdsNIFParse.NIFParseWrap.GetAESKey(out byte[] oriAesKey, out byte[] oriAesIv);
                // The v1 key and IV come from NIFParseWrap, which the constructor initialized
                // before RestoreData ran.
                using var inputStream = new MemoryStream(fileBytes);
                plaintext = Security.BinEncryption.DecryptData(inputStream, oriAesKey, oriAesIv);
                // Set only when v1 decryption succeeded, so a v1 file that fails to decrypt is
                // never rewritten as v2.
                wasV1 = plaintext != null;
            }

            // A null result means decryption failed; the store is left empty and the file is not
            // touched, not even by SaveData.
            if (plaintext == null) return;

            using var plainStream = new MemoryStream(plaintext);
            // The version check only logs or sets the update-required flag and swallows its own
            // exceptions, so a bad Version value does not stop deserialization.
            versionCheck(plainStream);

            var serializer = new System.Xml.Serialization.XmlSerializer(deserializeType);
            // XElement.Load in the version check read the stream to its end; without this rewind
            // Deserialize would start at the end and fail.
            plainStream.Seek(0, SeekOrigin.Begin);
            // A Deserialize or apply exception propagates to RestoreData's catch before the Remove
            // below runs, which leaves the path in unreadFiles.
            object restoredData = serializer.Deserialize(plainStream);
            apply(restoredData);
            // Reached only after apply succeeded, which makes this file eligible for saving at
            // exit.
            unreadFiles.Remove(path);

            // v1 で読んだファイルは v2 で書き直す。
            if (wasV1)
            {
                // Task.Run moves the async call onto the thread pool while GetResult blocks the
                // caller until it finishes; with ConfigureAwait(false) the continuation does not
                // need the blocked caller's context. The decrypt above and SaveOne use the same
                // pattern.
                byte[] v2Bytes = System.Threading.Tasks.Task.Run(async () =>
                    await Security.BinEncryption.EncryptAsync(kind, plaintext).ConfigureAwait(false))
                    .GetAwaiter().GetResult();
                // The rewrite happens right after a successful v1 load, so the next start takes
                // the v2 branch; if EncryptAsync throws, the exception reaches RestoreData's catch
                // but the store is already filled and the path is already off unreadFiles.
                File.WriteAllBytes(path, v2Bytes);
            }
        }

        /// <summary>
        /// Unlike RestoreData there is no per-file catch here, so an exception in one SaveOne
        /// leaves the later files unwritten and passes up to TerminateApp's caller.
        /// </summary>
        private static void SaveData()
        {
            FileManager fileManager = new FileManager();
            string appDataPath = fileManager.GetUserDataPath();

            // SettingData
            SaveOne(
                appDataPath + "SettingData.bin",
                Security.BinFileKind.SettingData,
                typeof(SettingData[]),
                () =>
                {
                    // Copying into a fresh array makes the serialized type match the array type
                    // RestoreOne deserializes; an empty store writes an empty array rather than
                    // skipping the file.
                    var arr = new SettingData[DataManager.Instance.SettingDataStore.DataList.Count];
                    DataManager.Instance.SettingDataStore.DataList.CopyTo(arr, 0);
                    return arr;
                },
                appDataPath + "SettingData_NotEncrypt.xml");

            // NwstBox
            SaveOne(
                appDataPath + "NwstData.bin",
                Security.BinFileKind.NwstData,
                typeof(NwstBox[]),
                () =>
                {
                    var arr = new NwstBox[DataManager.Instance.NwstBoxDataStore.DataList.Count];
                    DataManager.Instance.NwstBoxDataStore.DataList.CopyTo(arr, 0);
                    return arr;
                },
                appDataPath + "NwstData_NotEncrypt.xml");

            // ActsBox
            SaveOne(
                appDataPath + "ActsData.bin",
                Security.BinFileKind.ActsData,
                typeof(ActsBox[]),
                () =>
                {
                    var arr = new ActsBox[DataManager.Instance.ActsBoxDataStore.DataList.Count];
                    DataManager.Instance.ActsBoxDataStore.DataList.CopyTo(arr, 0);
                    return arr;
                },
                appDataPath + "ActsData_NotEncrypt.xml");
        }

        // 1ファイル分のシリアライズ + v2 暗号化 + 書き込み。
        private static void SaveOne(string path, Security.BinFileKind kind, Type serializeType, Func<object> getData, string debugXmlPath)
        {
            // Files that existed but failed to load are skipped, so their contents on disk are not
            // replaced by an empty or partial store.
            if (unreadFiles.Contains(path)) return;
            var serializer = new System.Xml.Serialization.XmlSerializer(serializeType);

            byte[] plaintext;
            using (var ms = new MemoryStream())
            {
                // The whole XML is built in memory and encrypted as one buffer before the write,
                // so a serialization or encryption failure happens before the file is touched.
                serializer.Serialize(ms, getData());
                plaintext = ms.ToArray();

                // v2 で暗号化して書き込み
                byte[] v2Bytes = System.Threading.Tasks.Task.Run(async () =>
                    await Security.BinEncryption.EncryptAsync(kind, plaintext).ConfigureAwait(false))
                    .GetAwaiter().GetResult();
                // Always writes v2, whatever format the file was read in.
                File.WriteAllBytes(path, v2Bytes);
            }
        }

        // SettingData.xml読込みXMLバージョンチェック
        private static void CheckXMLVersionForSetting(Stream fs)
        {
            // Reads SettingData/Version as a child of the XML root. Example: if it reads "5" and
            // VERSION_SETTING_DATA is 4, the update-required flag is set; "3" or "4" changes
            // nothing.
            try
            {
                fs.Seek(0, SeekOrigin.Begin);
                XElement xe = XElement.Load(fs);
                string version = "";
                XElement settingData = xe.Element("SettingData");
                if (settingData != null)
                {
                    XElement versionElement = settingData.Element("Version");
                    if (versionElement != null)
                    {
                        version = versionElement.Value;
                    }
                }
                Console.WriteLine("XML(SettingData) version : " + version);

                // A missing SettingData or Version element leaves the empty string, which is
                // accepted without any flag.
                if (version.Equals(""))
                {
                    //Version未定義の場合は何もしない(SaveData時にプログラム側のVersionを設定する)。
                }
                else
                {
                    // int.Parse throws on non-numeric text such as "1.0"; the catch below then
                    // logs it, and the file is treated as having no version.
                    int versionTemp = int.Parse(version);
                    if (versionTemp == SettingData.VERSION_SETTING_DATA)
                    {
                        //Version一致
                    }
                    else if (versionTemp < SettingData.VERSION_SETTING_DATA)
                    {
                        //プログラムのValue定義名DATA_VERSIONより小さいものはVersion不一致とみなす。
                    }
                    else
                    {
                        //スマホでSettingData.xmlを受領した場合、versionが大きくなって読み込めなくなる。
                        //アプリバージョンが古い旨をエラーとして設定する。
                        DataManager.Instance.initializeDataError.ErrorCode = ENSTError.ERROR_CODE.ENST_ERROR_APP_REQUIRE_UPDATE;
                    }
                }
            }
            catch (Exception ex)
            {
                //Version未定義の場合はExceptionとして何もしない(SaveData時にプログラム側のVersionを設定する)。
                Console.WriteLine(ex.ToString());
            }
        }

        // ActsData.xml読込みXMLバージョンチェック
        private static void CheckXMLVersionForActs(Stream fs)
        {
            // Same rule as for settings, applied to ActsBox/Version against VERSION_ACTSBOX; only
            // a higher file version sets the flag, and nothing here clears it, so one newer file
            // of any kind stops SaveData for all three.
            try
            {
                fs.Seek(0, SeekOrigin.Begin);
                XElement xe = XElement.Load(fs);
                string version = "";
                XElement actsBox = xe.Element("ActsBox");
                if (actsBox != null)
                {
                    XElement versionElement = actsBox.Element("Version");
                    if (versionElement != null)
                    {
                        version = versionElement.Value;
                    }
                }
                Console.WriteLine("XML(ActsBox) version : " + version);

                if (version.Equals(""))
                {
                    //Version未定義の場合は何もしない
                }
                else
                {
                    int versionTemp = int.Parse(version);
                    if (versionTemp == ActsBox.VERSION_ACTSBOX)
                    {
                        //Version一致
                    }
                    else if (versionTemp < ActsBox.VERSION_ACTSBOX)
                    {
                        //プログラムのValue定義名DATA_VERSIONより小さいものはVersion不一致とみなす。
                    }
                    else
                    {
                        //アプリバージョンが古い旨をエラーとして設定する。
                        DataManager.Instance.initializeDataError.ErrorCode = ENSTError.ERROR_CODE.ENST_ERROR_APP_REQUIRE_UPDATE;
                    }
                }
            }
            catch (Exception ex)
            {
                //Version未定義の場合はExceptionとして何もしない
                Console.WriteLine(ex.ToString());
            }
        }

        // NwstData.xml読込みXMLバージョンチェック
        private static void CheckXMLVersionForNwst(Stream fs)
        {
            // Same rule against VERSION_NWSTBOX; it runs between the settings and Acts checks, but
            // the order does not change the outcome because each check can only set the flag.
            try
            {
                fs.Seek(0, SeekOrigin.Begin);
                XElement xe = XElement.Load(fs);
                string version = "";
                XElement nwstBox = xe.Element("NwstBox");
                if (nwstBox != null)
                {
                    XElement versionElement = nwstBox.Element("Version");
                    if (versionElement != null)
                    {
                        version = versionElement.Value;
                    }
                }
                Console.WriteLine("XML(NwstBox) version : " + version);

                if (version.Equals(""))
                {
                    //Version未定義の場合は何もしない
                }
                else
                {
                    int versionTemp = int.Parse(version);
                    if (versionTemp == NwstBox.VERSION_NWSTBOX)
                    {
                        //Version一致
                    }
                    else if (versionTemp < NwstBox.VERSION_NWSTBOX)
                    {
                        //プログラムのValue定義名DATA_VERSIONより小さいものはVersion不一致とみなす。
                    }
                    else
                    {
                        //アプリバージョンが古い旨をエラーとして設定する。
                        DataManager.Instance.initializeDataError.ErrorCode = ENSTError.ERROR_CODE.ENST_ERROR_APP_REQUIRE_UPDATE;
                    }
                }
            }
            catch (Exception ex)
            {
                //Version未定義の場合はExceptionとして何もしない
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Each window created on activation gets a minimum size of 900 by 720 and the app name as
        /// its title.
        /// </summary>
        protected override Window CreateWindow(IActivationState activationState)
        {
            Window window = base.CreateWindow(activationState);
            window.MinimumHeight = 720; // 最小の高さ
            window.MinimumWidth = 900;  // 最小の幅

            //ウィンドウタイトルにアプリ名を表示する。
            window.Title = AppInfo.Name.ToString();
            return window;
        }
    }
}
