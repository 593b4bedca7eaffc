using ENST.FTPSetting;

namespace ENST.ActsEdit;

/// <summary>
/// Edits one transfer setting (the selected entry of the transfer-setting store) with the FTP
/// setting view, and goes back to the page that opened it on save or cancel.
/// </summary>
public partial class ActsEditMainPage : ContentPage
{
    private PageManager.PAGE_TYPE parent;

    public ActsEditMainPage()
    {
        PageManager.Instance.CurrentPage = PageManager.PAGE_TYPE.PAGE_ACTS;
        PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_NONE;
        parent = PageManager.Instance.ParentPage;

        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        PageManager.Instance.ParentPage = parent;
    }

    private async void OnSaveButtonClicked(object sender, EventArgs e)
    {
        if (((FtpSettingViewModel)FTPSettingMainView.BindingContext).CheckData())
        {
            FTPSettingMainView.OnSave();
            PageManager.Instance.IsActsSettingCancel = false;
            PageManager.Instance.NextPage = parent;
            await Navigation.PopAsync();
        }
        else
        {
            await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.COMMON_Msg_CannotSaveTitle, ENST.Resources.COMMON_Msg_CannotSaveMsg, ENST.Resources.COMMON_Button_OK);
        }
    }

    private async void OnCancelButtonClicked(object sender, EventArgs e)
    {
        FTPSettingMainView.OnCancel();
        // An entry created for this edit and never saved is removed again.
        DataManager.Instance.ActsBoxDataStore.Cancel();
        PageManager.Instance.IsActsSettingCancel = true;
        PageManager.Instance.NextPage = parent;
        await Navigation.PopAsync();
    }
}
