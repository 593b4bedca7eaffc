using ENST.TCPIPSetting;
using ENST.WirelessLANSetting;
using static DotnetEdsNIFParse.NIFParseWrap;

namespace ENST.NwstSetting;

/// <summary>
/// Edits one network profile (the selected entry of the profile store): name, interface and
/// connection type here, TCP/IP and wireless LAN on their own pages, which work on EditingNwst.
/// Save or cancel goes back to the page that opened this one.
/// </summary>
public partial class NwstSettingMainView : ContentView
{
    private NwstSettingViewModel vm = new NwstSettingViewModel();

    private bool onInitializing = true;

    /// <summary>
    /// An existing profile has its wireless setting. A new one, or one whose connection type was
    /// changed, has it only once the wireless LAN page has been saved.
    /// </summary>
    private bool isWirelessSet = !PageManager.Instance.IsNwstSettingNew;

    public NwstSettingMainView()
    {
        InitializeComponent();
        BindingContext = vm;

        // The picker handlers fired while the bindings settle are skipped, so an opened profile
        // keeps its TCP/IP settings.
        Wireless_Form.IsVisible = IsWireless;
        onInitializing = false;
    }

    private bool IsWireless => vm.EditingItem.Nmtd != NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_ETHER;

    private void Entry_Unfocused(object sender, FocusEventArgs e)
    {
        vm.CheckAndSetNwstName();
    }

    private void OnChangeInterface(object sender, EventArgs e)
    {
        if (onInitializing)
        {
            return;
        }
        Wireless_Form.IsVisible = IsWireless;
        ApplyTCPIPPreset();
    }

    private void OnChangeConnectMethod(object sender, EventArgs e)
    {
        if (onInitializing)
        {
            return;
        }
        // The key must be entered again for the new connection type.
        vm.ResetWirelessSetting();
        isWirelessSet = false;
        vm.OnChangeWirelessMethod();
        ApplyTCPIPPreset();
    }

    /// <summary>
    /// The TCP/IP defaults of the view model for the interface and connection type now chosen.
    /// </summary>
    private void ApplyTCPIPPreset()
    {
        if (!IsWireless)
        {
            vm.SetTCPIPSettingForEther();
        }
        else if (vm.EditingItem.Wset.Ctyp == NETWORK_WIRELESS_CONNECTION_N.NETWORK_WIRELESS_CONNECTION_INFRASTRUCTURE)
        {
            vm.SetTCPIPSettingForInfraAP();
        }
        else
        {
            vm.SetTCPIPSettingForCameraAP();
        }
    }

    private void OnTCPIPSetting(object sender, EventArgs e)
    {
        OpenSubPage(() => new TCPIPSettingMainPage());
    }

    private void OnWirelessLANSetting(object sender, EventArgs e)
    {
        OpenSubPage(() => new WirelessLANSettingMainPage());
    }

    /// <summary>
    /// The sub page's view model copies EditingNwst when it is built, so the profile is handed
    /// over first. The sub page sets NextPage to this page before it pops.
    /// </summary>
    private void OpenSubPage(Func<ContentPage> inCreatePage)
    {
        vm.UpdateEditingData();
        PageManager.Instance.ParentPage = PageManager.PAGE_TYPE.PAGE_NWST;
        ContentPage page = inCreatePage();
        page.Disappearing += SubPage_Disappearing;
        Navigation.PushAsync(page);
    }

    private void SubPage_Disappearing(object sender, EventArgs e)
    {
        if (PageManager.Instance.NextPage != PageManager.PAGE_TYPE.PAGE_NWST)
        {
            return;
        }
        if (sender is WirelessLANSettingMainPage page && page.FindByName<WirelessLANSettingMainView>("WirelessLANSettingMainView").isSaved)
        {
            isWirelessSet = true;
        }
        // What the sub page saved is in EditingNwst; after a cancel it is the profile handed over.
        vm.ReloadItem();
    }

    private async void OnSaveButtonClicked(object sender, EventArgs e)
    {
        vm.SetWirelessSettingFlag(IsWireless && !isWirelessSet);
        switch (vm.CheckData().ErrorCode)
        {
            case ENSTError.ERROR_CODE.ENST_ERROR_OK:
                vm.Save();
                await GoBack(false);
                break;
            case ENSTError.ERROR_CODE.ENST_ERROR_WIRELESS_SETTING_NOT_SET:
                await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.COMMON_Msg_CannotSaveTitle,
                    ENST.Resources.NwstSetting_Label_NwstSetting_WirelessLAN_Setting + ": " + ENST.Resources.COMMON_Label_NotSet, ENST.Resources.COMMON_Button_OK);
                break;
            default:
                await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.COMMON_Msg_CannotSaveTitle, ENST.Resources.COMMON_Msg_CannotSaveMsg, ENST.Resources.COMMON_Button_OK);
                break;
        }
    }

    private async void OnCancelButtonClicked(object sender, EventArgs e)
    {
        // A profile created for this edit and never saved is removed again.
        vm.Cancel();
        await GoBack(true);
    }

    /// <summary>
    /// The opener reads these once this page has gone: the wizard CurrentPage and
    /// IsNwstSettingCancel, the network-setting page NextPage (its own page type).
    /// </summary>
    private Task GoBack(bool isCancel)
    {
        PageManager.Instance.IsNwstSettingCancel = isCancel;
        PageManager.Instance.CurrentPage = PageManager.PAGE_TYPE.PAGE_NWST;
        PageManager.Instance.NextPage = PageManager.Instance.ParentPage;
        return Navigation.PopAsync();
    }
}
