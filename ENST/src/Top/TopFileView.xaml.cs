/*
 * Loads and saves data files through FileManager and reports each outcome in an alert dialog
 * titled after the button that was used. Reading refreshes the TopMainView found by name on the
 * parent before any dialog, so the table shows whatever was loaded, even when an error follows.
 * Saving stops early when no selected data has a binary. Before the first save from this view, it
 * shows a notice about name length. Cancelled reads and writes show nothing.
 */
using CommunityToolkit.Maui.Views;
using System.Text.Json;

namespace ENST.Top;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class TopFileView : ContentView
{
    public TopFileView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Cleared after the name-length notice is shown, so later saves from this same view instance
    /// skip it; a new TopFileView shows it again.
    /// </summary>
    private bool isShowAlertMsg = true;

    private async void OnReadFromFile(object sender, EventArgs e)
    {
        ENSTError enstError = await FileManager.ReadFromFile();

        // テーブル画面を更新
        TopMainView topMainView = (TopMainView)this.Parent.FindByName("TopMainViewInstance");
        // The parent must hold an element named "TopMainViewInstance" of type TopMainView, or this
        // cast fails. The refresh runs for every result code, including cancel.
        topMainView.UpdateView();

        switch (enstError.ErrorCode)
        {
            case ENSTError.ERROR_CODE.ENST_ERROR_OK:
                await CommonMessageUtil.DisplayAlertDialog(
                    ENST.Resources.TopFile_Button_Open_NWST_File,
                    ENST.Resources.COMMON_Msg_Success,
                    ENST.Resources.COMMON_Button_OK);
                break;

            case ENSTError.ERROR_CODE.ENST_ERROR_FILE_ALREADY_EXIST_SAME_DATA:
                await CommonMessageUtil.DisplayAlertDialog(
                    ENST.Resources.TopFile_Button_Open_NWST_File,
                    ENST.Resources.TopFile_Msg_AlreadyRegisterd,
                    ENST.Resources.COMMON_Button_OK);
                break;

            case ENSTError.ERROR_CODE.ENST_ERROR_FILE_CANCEL:
                break;

            // Any result code not handled above, such as an error other than duplicate data, gets
            // the generic read-error message.
            default:
                await CommonMessageUtil.DisplayAlertDialog(
                    ENST.Resources.TopFile_Button_Open_NWST_File,
                    ENST.Resources.TopFile_Msg_ReadFileErr,
                    ENST.Resources.COMMON_Button_OK);
                break;
        }
    }

    private async void OnWriteToFile(object sender, EventArgs e)
    {

        // The null-conditional makes "nothing selected" and "selected item without binary" both
        // count as no data.
        bool dataIsNull = DataManager.Instance.SettingDataStore.SelectedData?.Binary is null;

        // 現在選択中のdataがnull
        if (dataIsNull)
        {
            await CommonMessageUtil.DisplayAlertDialog(
                ENST.Resources.TopFile_Button_Save_NWST_File,
                ENST.Resources.TopFile_Msg_FileWriteError,
                ENST.Resources.COMMON_Button_OK);
            return;
        }

        if (isShowAlertMsg)
        {
            await CommonMessageUtil.DisplayAlertDialog(
                ENST.Resources.TopFile_Button_Save_NWST_File,
                ENST.Resources.FileManager_Seve_NameLength_Alert,
                ENST.Resources.COMMON_Button_OK);
            // Cleared only after the dialog is dismissed, so the notice is always seen before the
            // save picker opens.
            isShowAlertMsg = false;
        }


        ENSTError enstError = await FileManager.WriteToFile();

        switch (enstError.ErrorCode)
        {
            case ENSTError.ERROR_CODE.ENST_ERROR_FILE_CANCEL:
                break;

            case ENSTError.ERROR_CODE.ENST_ERROR_OK:
                await CommonMessageUtil.DisplayAlertDialog(
                    ENST.Resources.TopFile_Button_Save_NWST_File,
                    ENST.Resources.COMMON_Msg_Success,
                    ENST.Resources.COMMON_Button_OK);
                break;

            case ENSTError.ERROR_CODE.ENST_ERROR_FILE_PERMISSION_ERROR:
                await CommonMessageUtil.DisplayAlertDialog(
                    ENST.Resources.TopFile_Button_Save_NWST_File,
                    ENST.Resources.TopFile_Msg_FileWriteError_Permission,
                    ENST.Resources.COMMON_Button_OK);
                break;

            // Every result code not matched above falls back to the generic write-error message.
            default:
                await CommonMessageUtil.DisplayAlertDialog(
                    ENST.Resources.TopFile_Button_Save_NWST_File,
                    ENST.Resources.TopFile_Msg_FileWriteError,
                    ENST.Resources.COMMON_Button_OK);
                break;
        }


    }
}
