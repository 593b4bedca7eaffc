/*
 * Registers itself in PageManager as the current top page, clears the next page, and hosts a
 * TopMainView built in code. Each time it appears, it clears the parent page and checks the error
 * that DataManager recorded while initializing its data.
 */
using System.Text.Json;

namespace ENST.Top;

public partial class TopMainPage : ContentPage
{
	public TopMainPage()
	{
        PageManager.Instance.CurrentPage = PageManager.PAGE_TYPE.PAGE_TOP;
        PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_NONE;

        InitializeComponent();

        // Set after InitializeComponent, so this view replaces any content the XAML declared.
        this.Content = new TopMainView();
    }

    protected override async void OnAppearing()
    {


        PageManager.Instance.ParentPage = PageManager.PAGE_TYPE.PAGE_NONE;


        // BaseDataの初期化中にエラーが発生していたら
        switch (DataManager.Instance.initializeDataError.ErrorCode)
        {
            case ENSTError.ERROR_CODE.ENST_ERROR_APP_REQUIRE_UPDATE:
                await CommonMessageUtil.DisplayAlertDialog(
                ENST.Resources.App_Msg_NewFormatDataFound,
                ENST.Resources.App_Msg_ExitApp,
                ENST.Resources.COMMON_Button_OK
                );
                // Shown when initialization reported that the app needs an update; after the
                // dialog, it asks the main window to close. The error code is left as it is, so
                // the check would match again on a later appearance.
                System.Diagnostics.Process.GetCurrentProcess().CloseMainWindow();
                break;
            case ENSTError.ERROR_CODE.ENST_ERROR_APP_REQUIRE_CHANGE_MOVIEMODE:
                await CommonMessageUtil.DisplayAlertDialog(
                ENST.Resources.COMMON_Msg_Error_NotSupportedVideoMode,string.Empty,
                ENST.Resources.COMMON_Button_OK
                );
                // Reset to OK so the unsupported-video-mode message is shown only on the first
                // appearance, not every time the page returns.
                DataManager.Instance.initializeDataError.ErrorCode = ENSTError.ERROR_CODE.ENST_ERROR_OK;
                break;
            default:
                break;
        }

    }

}
