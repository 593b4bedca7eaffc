/*
 * Moves communication settings between files and the shared setting-data store through one
 * ENST.FileManager instance. ReadFromFile asks it for a path, wraps the file's bytes in a
 * SettingData, and selects that in the store if valid and new. WriteToFile hands the store's
 * selected entry and its Path to it for writing.
 */
using System;
using System.Threading.Tasks;

namespace ENST.Top
{
    internal class FileManager
    {
        private static ENST.FileManager fm = new ENST.FileManager();

        public FileManager()
        {
        }

        /// <summary>
        /// ファイルから通信設定を読み込み、一覧に追加して選択する
        /// </summary>
        public static async Task<ENSTError> ReadFromFile()
        {
            ENSTError error = new ENSTError(ENSTError.ERROR_CODE.ENST_ERROR_OK);
            ENST.FileManager.FMReturn picked = await fm.FilepathForRead();
            // Any non-OK result from the path picker is returned as is, before any file is read.
            if (picked.error.ErrorCode != ENSTError.ERROR_CODE.ENST_ERROR_OK)
            {
                return picked.error;
            }

            // SaveToFileが先頭に付加する24バイトのヘッダを除く
            byte[] bytes = System.IO.File.ReadAllBytes(picked.selectedPath);
            // A 100-byte file gives SettingData its last 76 bytes; a file of 24 bytes or fewer is
            // passed whole.
            SettingData data = new SettingData(bytes.Length > 24 ? bytes[24..] : bytes, picked.selectedPath);
            IDataStore<SettingData> dataStore = DataManager.Instance.SettingDataStore;
            // Validity is checked first, so invalid data is never compared with the store; only
            // data passing both checks is selected.
            if (!data.isValidData)
            {
                error.ErrorCode = ENSTError.ERROR_CODE.ENST_ERROR_FILE_INVALID_DATA;
            }
            else if (dataStore.IsDataExist(data))
            {
                error.ErrorCode = ENSTError.ERROR_CODE.ENST_ERROR_FILE_ALREADY_EXIST_SAME_DATA;
            }
            else
            {
                dataStore.Select(data);
            }
            return error;
        }

        /// <summary>
        /// 選択している通信設定をファイルに書き込む
        /// </summary>
        public static async Task<ENSTError> WriteToFile()
        {
            // Returns ENST_ERROR_OK without writing when the selected data has no Binary.
            ENSTError error = new ENSTError(ENSTError.ERROR_CODE.ENST_ERROR_OK);
            IDataStore<SettingData> dataStore = DataManager.Instance.SettingDataStore;
            // SelectedIndex must lie within DataList; an out-of-range index throws before the null
            // check.
            SettingData data = dataStore.DataList[dataStore.SelectedIndex];

            if (data == null)
            {
                error.ErrorCode = ENSTError.ERROR_CODE.ENST_ERROR_FILE_INVALID_DATA;
                return error;
            }

            if (data.Binary != null)
            {
                // The writer's own error result replaces the OK default.
                error = (await fm.FilepathForWrite(data.Path, data)).error;
            }
            return error;
        }
    }
}
