using System.IO;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Storage;

namespace ENST
{
    /// <summary>
    /// Paths of the user's data and of the files the user picks in the host's file dialogs.
    /// </summary>
    public class FileManager
    {
        /// <summary>
        /// Result of a file dialog: the error code and the path the user chose.
        /// </summary>
        public class FMReturn
        {
            public ENSTError error = new ENSTError(ENSTError.ERROR_CODE.ENST_ERROR_OK);
            public string selectedPath;
        }

        /// <summary>
        /// The user's data folder, ending with a separator.
        /// </summary>
        public string GetUserDataPath()
        {
            string path = FileSystem.Current.AppDataDirectory;
            Directory.CreateDirectory(path);
            return path.EndsWith(Path.DirectorySeparatorChar) ? path : path + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Lets the user pick a file to open.
        /// </summary>
        public async Task<FMReturn> FilepathForRead()
        {
            FMReturn ret = new FMReturn();
            FileResult result = await FilePicker.Default.PickAsync();
            if (result == null)
            {
                ret.error.ErrorCode = ENSTError.ERROR_CODE.ENST_ERROR_FILE_CANCEL;
            }
            else
            {
                ret.selectedPath = result.FullPath;
            }
            return ret;
        }

        /// <summary>
        /// Lets the user pick a certificate file; inPath is the one chosen before, if any.
        /// </summary>
        public Task<FMReturn> FilepathForCert(string inPath)
        {
            return FilepathForRead();
        }

        /// <summary>
        /// Lets the user choose where to save the setting, starting from inPath, and saves it there.
        /// </summary>
        public async Task<FMReturn> FilepathForWrite(string inPath, SettingData inData)
        {
            FMReturn ret = new FMReturn();
            string suggested = inPath ?? Path.Combine(GetUserDataPath(), inData.Name + ".nif");
            // The saver creates the chosen file; SaveToFile writes the setting into it.
            ret.selectedPath = (await FileSaver.Default.SaveAsync(Path.GetDirectoryName(suggested), Path.GetFileName(suggested), Stream.Null)).FilePath;
            if (ret.selectedPath == null)
            {
                ret.error.ErrorCode = ENSTError.ERROR_CODE.ENST_ERROR_FILE_CANCEL;
            }
            else if (inData.SaveToFile(ret.selectedPath) != 0)
            {
                ret.error.ErrorCode = Directory.Exists(Path.GetDirectoryName(ret.selectedPath))
                    ? ENSTError.ERROR_CODE.ENST_ERROR_FILE_PERMISSION_ERROR
                    : ENSTError.ERROR_CODE.ENST_ERROR_FILE_EXCEPTION;
            }
            return ret;
        }
    }
}
