/*
 * Edits one wireless LAN setting held by a single view model, and shows or hides form sections to
 * match the connection type, authentication, encryption and channel chosen. The constructor builds
 * the UI, binds it to the view model, sets the first visibility and then enables password
 * invalidation on the view model. Visibility cascades: InitializeFormVisible calls OnChangeAuth or
 * OnChangeEncryption, and OnChangeAuth calls OnChangeEncryption. Each handler returns at once when
 * its own section is hidden, so a section must be made visible before its handler is called. Save
 * checks the data before storing and popping back to the network settings page, and the SSID
 * search can restart itself on Retry.
 */
using System.Collections.Generic;
using ENST.WirelessLANSetting;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using static DotnetEdsNIFParse.NIFParseWrap;

namespace ENST.WirelessLANSetting;

public partial class WirelessLANSettingMainView : ContentView
{
    /// <summary>
    /// The only view model instance, also used as BindingContext, so bound controls and these
    /// handlers read and write the same EditingItem.
    /// </summary>
    WirelessLanSettingViewModel wirelessLanSettingViewModel = new WirelessLanSettingViewModel();
    /// <summary>
    /// Set to true only after a save passes CheckData; nothing in this view sets it back to false.
    /// </summary>
    public bool isSaved = false;
    /// <summary>
    /// True only while the constructor runs.
    /// </summary>
    private bool onInitializing = true;

    public WirelessLANSettingMainView()
	{
		InitializeComponent();
		// Must come before InitializeFormVisible, which reads EditingItem and triggers bindings on
		// the controls it shows.
		this.BindingContext = wirelessLanSettingViewModel;

        InitializeFormVisible();

        onInitializing = false;
		// Called last, after the first visibility cascade has already run.
		wirelessLanSettingViewModel.EnableInheritedPasswordInvalidation();
    }

    private void InitializeFormVisible()
    {
        // Auth_Form is made visible before OnChangeAuth runs, because that handler returns at once
        // on a hidden auth section and would then leave encryption, key index and password unset.
        if (wirelessLanSettingViewModel.EditingItem.Wset.Ctyp == NETWORK_WIRELESS_CONNECTION_N.NETWORK_WIRELESS_CONNECTION_INFRASTRUCTURE)
        {
            SSID_Form.IsVisible = true;
            Channel_Form.IsVisible = false;
            Auth_Form.IsVisible = true;
            Encryption_Form.IsVisible = false;
            PassFormat_Form.IsVisible = false;
            KeyIndex_Form.IsVisible = false;
            Pass_Form.IsVisible = false;
            OnChangeAuth(null, null);
            return;
        }
        else if (wirelessLanSettingViewModel.EditingItem.Wset.Ctyp == NETWORK_WIRELESS_CONNECTION_N.NETWORK_WIRELESS_CONNECTION_MICRO_AP_MANUAL)
        {
            // Manual micro AP shows the channel and encryption sections and hides SSID search, and
            // OnChangeEncryption then decides whether the password is shown.
            SSID_Form.IsVisible = true;
            SSID_Button_Search.IsVisible = false;
            Channel_Form.IsVisible = true;
            Auth_Form.IsVisible = false;
            Encryption_Form.IsVisible = true;
            Pass_Form.IsVisible = false;
            KeyIndex_Form.IsVisible = false;
            OnChangeEncryption(null, null);
            return;
        }
        else if (wirelessLanSettingViewModel.EditingItem.Wset.Ctyp == NETWORK_WIRELESS_CONNECTION_N.NETWORK_WIRELESS_CONNECTION_MICRO_AP_AUTO)
        {
            // Automatic micro AP leaves only the SSID entry, without its search button.
            SSID_Form.IsVisible = true;
            SSID_Button_Search.IsVisible = false;
            Channel_Form.IsVisible = false;
            Auth_Form.IsVisible = false;
            Encryption_Form.IsVisible = false;
            PassFormat_Form.IsVisible = false;
            KeyIndex_Form.IsVisible = false;
            Pass_Form.IsVisible = false;
            return;
        }

        // Any other connection type hides every section.
        SSID_Form.IsVisible = false;
        Channel_Form.IsVisible = false;
        Auth_Form.IsVisible = false;
        Encryption_Form.IsVisible = false;
        PassFormat_Form.IsVisible = false;
        KeyIndex_Form.IsVisible = false;
        Pass_Form.IsVisible = false;
    }

    /**
     * Cancelボタン押下
     */
	private void OnCancelButtonClicked(object sender, EventArgs e)
    {
        // The view model handles the cancel first, and isSaved stays false on this path.
        wirelessLanSettingViewModel.OnCancel();

        // NextPage is set before the pop, so it is already in place when this page leaves the
        // stack.
        PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_NWST;
        Navigation.PopAsync();
    }

    /**
     * Saveボタン押下
     */
    private async void OnSaveButtonClicked(object sender, EventArgs e)
    {
        // 入力値のチェック
        if (wirelessLanSettingViewModel.CheckData())
        {
            wirelessLanSettingViewModel.OnSave();
            isSaved = true;

            PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_NWST;
            // The pop is not awaited, so the handler returns while navigation runs.
            Navigation.PopAsync();
        }
        else
        {
            // A failed check leaves the page open and stores nothing.
            await CommonMessageUtil.DisplayAlertDialog(
                ENST.Resources.COMMON_Msg_CannotSaveTitle, ENST.Resources.COMMON_Msg_CannotSaveMsg, ENST.Resources.COMMON_Button_OK);
        }
    }

    private async void OnSearchSSID(object? sender, EventArgs e)
    {
        WifiConnection wifi = new WifiConnection();

        List<string> ssids = wifi.GetSSIDs();

        // An empty list takes the alert path, which shows the scanner's last status message.
        if (ssids.Count > 0)
        {
            string ssidChoice = "";
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                ssidChoice = await CommonMessageUtil.DisplayActionSheetDialog(
                    ENST.Resources.WirelessLANSetting_Msg_NearSSID,
                    ENST.Resources.COMMON_Button_SearchRetry,
                    ENST.Resources.COMMON_Button_Close,
                    ssids.ToArray()
                );
            });

            // The dialog can give null when it closes without a button choice, and nothing changes
            // then.
            if (ssidChoice == null)
            {
                return;
            }

            if (ssidChoice.Equals(ENST.Resources.COMMON_Button_SearchRetry))
            {
                // After the short delay the search restarts without await, so this call ends while
                // the new scan runs as its own async void call.
                await Task.Delay(50);
                OnSearchSSID(sender, e);
            }
            else if (!ssidChoice.Equals(ENST.Resources.COMMON_Button_Close))
            {
                // Any choice other than Retry or Close is taken to be one of the SSIDs listed.
                wirelessLanSettingViewModel.InputSSIDText = ssidChoice;
            }
        }
        else
        {
            bool isRetry = false;
            // Read before the dialog, from the same scanner that returned the empty list.
            string alertMessage = wifi.LastScanStatusMessage;
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                isRetry = await CommonMessageUtil.DisplayAlertDialog(
                    ENST.Resources.WirelessLANSetting_Msg_NearSSID,
                    alertMessage,
                    ENST.Resources.COMMON_Button_SearchRetry,
                    ENST.Resources.COMMON_Button_Close
                );
            });

            // A true result is treated as Retry and starts a new scan the same way as above.
            if (isRetry)
            {
                await Task.Delay(50);
                OnSearchSSID(sender, e);
            }
        }
    }

    /**
     * 認証プロンプト｜値変更
     */
    private void OnChangeAuth(object sender, EventArgs e)
    {
        // In micro AP modes the auth section is hidden, so changes reaching this handler leave the
        // form as it is.
        if (!Auth_Form.IsVisible)
        {
            return ;
        }

        // The view model adjusts encryption before the branches read Wnau and Wnab.
        wirelessLanSettingViewModel.SetEncryption();

        if (wirelessLanSettingViewModel.EditingItem.Wset.Wnau == NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_OPEN)
        {
            // OnChangeEncryption ignores its arguments, so both calls run the same logic.
            // KeyIndex_Form is hidden between them, and the second call then sets the final state.
            // For example, with Open and WEP, key index and password end up visible with the 26
            // style, and for any other encryption both end up hidden.
            Encryption_Form.IsVisible = true;
            OnChangeEncryption(null, null);
            KeyIndex_Form.IsVisible = false;
            OnChangeEncryption(sender, e);
        }
        else if (wirelessLanSettingViewModel.EditingItem.Wset.Wnau == NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_SHARED)
        {
            // With the encryption section hidden, OnChangeEncryption returns at once, so this
            // branch alone sets key index and password. WinUI and any platform other than Mac use
            // the Win style.
            Encryption_Form.IsVisible = false;
            OnChangeEncryption(null, null);
            KeyIndex_Form.IsVisible = true;
            Pass_Form.IsVisible = true;
            if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
            {
                Pass_Entry.Style = Microsoft.Maui.Controls.Application.Current.Resources["entryPassword26Win"] as Style; ;
            }
            else if (DeviceInfo.Current.Platform == DevicePlatform.MacCatalyst || DeviceInfo.Current.Platform == DevicePlatform.macOS)
            { 
                Pass_Entry.Style = Microsoft.Maui.Controls.Application.Current.Resources["entryPassword26Mac"] as Style;
            }
            else
            {
                Pass_Entry.Style = Microsoft.Maui.Controls.Application.Current.Resources["entryPassword26Win"] as Style; ;
            }
        }
        else if (wirelessLanSettingViewModel.EditingItem.Wset.Wnau == NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_WPA_WPA2_PSK)
        {
            // PSK shows only the password section, styled with the 64 variant for the platform.
            Encryption_Form.IsVisible = false;
            OnChangeEncryption(null, null);
            KeyIndex_Form.IsVisible = false;
            Pass_Form.IsVisible = true;
            if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
            {
                Pass_Entry.Style = Microsoft.Maui.Controls.Application.Current.Resources["entryPassword64Win"] as Style; ;
            }
            else if (DeviceInfo.Current.Platform == DevicePlatform.MacCatalyst || DeviceInfo.Current.Platform == DevicePlatform.macOS)
            {
                Pass_Entry.Style = Microsoft.Maui.Controls.Application.Current.Resources["entryPassword64Mac"] as Style;
            }
            else
            {
                Pass_Entry.Style = Microsoft.Maui.Controls.Application.Current.Resources["entryPassword64Win"] as Style; ;
            }
        }
        else if (wirelessLanSettingViewModel.EditingItem.Wset.Wnau == NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_WPA)
        {
            // WPA, WPA2 EAP, WAPI and Guest hide everything below authentication. Any other Wnau
            // value leaves the sections as they were.
            Encryption_Form.IsVisible = false;
            OnChangeEncryption(null, null);
            KeyIndex_Form.IsVisible = false;
            Pass_Form.IsVisible = false;
        }
        else if (wirelessLanSettingViewModel.EditingItem.Wset.Wnau == NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_WPA_WPA2_EAP)
        {
            Encryption_Form.IsVisible = false;
            OnChangeEncryption(null, null);
            KeyIndex_Form.IsVisible = false;
            Pass_Form.IsVisible = false;
        }
        else if (wirelessLanSettingViewModel.EditingItem.Wset.Wnau == NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_WAPI)
        {
            Encryption_Form.IsVisible = false;
            OnChangeEncryption(null, null);
            KeyIndex_Form.IsVisible = false;
            Pass_Form.IsVisible = false;
        }
        else if (wirelessLanSettingViewModel.EditingItem.Wset.Wnau == NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_GUEST)
        {
            Encryption_Form.IsVisible = false;
            OnChangeEncryption(null, null);
            KeyIndex_Form.IsVisible = false;
            Pass_Form.IsVisible = false;
        }
    }

    /**
     * 暗号化方式プロンプト｜値変更
     */
    private void OnChangeEncryption(object sender, EventArgs e)
    {
        // Also returns at once when called from OnChangeAuth after the encryption section was
        // hidden.
        if (!Encryption_Form.IsVisible)
        {
            return;
        }

        // Infrastructure shows key index and password only for Open authentication with WEP stored
        // in Wnab.Crtp.
        if (wirelessLanSettingViewModel.EditingItem.Wset.Ctyp == NETWORK_WIRELESS_CONNECTION_N.NETWORK_WIRELESS_CONNECTION_INFRASTRUCTURE)
        {
            if (wirelessLanSettingViewModel.EditingItem.Wset.Wnau == NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_OPEN && 
                wirelessLanSettingViewModel.EditingItem.Wset.Wnab.Crtp == NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_WEP)
            {
                KeyIndex_Form.IsVisible = true;
                Pass_Form.IsVisible = true;
                if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
                {
                    Pass_Entry.Style = Microsoft.Maui.Controls.Application.Current.Resources["entryPassword26Win"] as Style; ;
                }
                else if (DeviceInfo.Current.Platform == DevicePlatform.MacCatalyst || DeviceInfo.Current.Platform == DevicePlatform.macOS)
                {
                    Pass_Entry.Style = Microsoft.Maui.Controls.Application.Current.Resources["entryPassword26Mac"] as Style;
                }
                else
                {
                    Pass_Entry.Style = Microsoft.Maui.Controls.Application.Current.Resources["entryPassword26Win"] as Style; ;
                }
            }
            else
            {
                KeyIndex_Form.IsVisible = false;
                Pass_Form.IsVisible = false;
            }
        }
        else if (wirelessLanSettingViewModel.EditingItem.Wset.Ctyp == NETWORK_WIRELESS_CONNECTION_N.NETWORK_WIRELESS_CONNECTION_MICRO_AP_MANUAL)
        {
            // Manual micro AP reads the picker's SelectedWirelessEncryptionChoice instead of
            // Wnab.Crtp. AES shows the password with the single entryPassword8 style on every
            // platform.
            if (wirelessLanSettingViewModel.SelectedWirelessEncryptionChoice.Value == NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_AES)
            {
                Pass_Form.IsVisible = true;
                Pass_Entry.Style = Microsoft.Maui.Controls.Application.Current.Resources["entryPassword8"] as Style ;
            }
            else
            {
                Pass_Form.IsVisible = false;
            }
        }
    }

    /**
     * 入力欄｜フォーカス喪失
     */
    private void Entry_Unfocused(object? sender, FocusEventArgs e)
    {
        var entry = (Entry)sender;
        // A null sender returns here with no check run.
        if (entry == null) return;

        // Entries are told apart by StyleId, and only the SSID and password entries start a view
        // model check on losing focus.
        if (entry.StyleId.Equals(this.SSID_Entry.StyleId))
        {
            wirelessLanSettingViewModel.CheckAndSetSSID();
        }
        else if (entry.StyleId.Equals(this.Pass_Entry.StyleId))
        {
            wirelessLanSettingViewModel.CheckAndSetPass();
        }

    }

    /**
     * チャンネル｜値変更
     */
    private void ChannelSelectedIndexChanged(object sender, EventArgs e)
    {
        // For 6 GHz the encryption section is hidden and the password is always shown. Otherwise
        // AES in Wnab.Crtp decides it, and no password style is set in either case.
        if (wirelessLanSettingViewModel.is6GHz)
        {
            Encryption_Form.IsVisible = false;
            Pass_Form.IsVisible = true;
        }
        else
        {
            Encryption_Form.IsVisible = true;
            if (wirelessLanSettingViewModel.EditingItem.Wset.Wnab.Crtp == NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_AES)
            {
                Pass_Form.IsVisible = true;
            }
            else
            {
                Pass_Form.IsVisible = false;
            }
        }
    }
}
