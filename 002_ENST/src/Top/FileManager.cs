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
                string path = data.Path;
                error = (await fm.FilepathForWrite(path, data)).error;
            }
            return error;
        }
    }
}
