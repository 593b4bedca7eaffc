/*
 * Drives the network profile editor and its TCP/IP and wireless LAN pages through AppSession, then
 * checks what the profile store holds afterwards. Each fact starts its own session and reaches the
 * editor in one of two ways: through the wizard's step 2, or through OpenProfile, which sets the
 * profile store and PageManager before pushing the page. Controls are found by element name, and
 * reads or writes on them go through AppSession.Run, which the helpers Pick, Visible and
 * AnswerAlert wrap. A page must be awaited with Shown before its controls are looked up, and each
 * alert raised is answered before the test goes on. The two theories call NetworkCommonUtil's
 * address and key checks directly, with no page involved.
 */
using System.Runtime.InteropServices;
using ENST.NetworkSettingWizard;
using ENST.NwstSetting;
using ENST.TCPIPSetting;
using ENST.WirelessLANSetting;
using Microsoft.Maui;
using Stubs;
using static DotnetEdsNIFParse.NIFParseWrap;

namespace ENST.Tests;

/// <summary>
/// The network profile editor, its TCP/IP and wireless LAN pages and the nearby Wi-Fi scan, driven
/// through the pages' own handlers: from the wizard's step 2, and pushed the way the network-setting
/// page pushes it.
/// </summary>
[Collection("App")]
public class NwstSettingTests
{
    // The Wi-Fi scan stand-in reads ENST_SIM_WIFI from the process environment, which
    // Environment.SetEnvironmentVariable does not change on Linux.
    [DllImport("libc", EntryPoint = "setenv")]
    private static extern int SetNativeEnv(string name, string value, int overwrite);

    /// <summary>
    /// The casts assume the page is a ContentPage whose Content is a Layout with the wanted view as
    /// its first child; any other shape ends in an InvalidCastException or an indexing failure.
    /// </summary>
    private static T ViewOf<T>(Page page) where T : View => (T)((Layout)((ContentPage)page).Content).Children[0];

    /// <summary>Picks the picker item whose Name is the given text, as a user picks a row.</summary>
    private static Task Pick(Element root, string pickerName, string itemName) => AppSession.Run(() =>
    {
        var picker = AppSession.Find<Picker>(root, pickerName);
        // IndexOf gives -1 when no item has that text, which clears the selection; the assert then
        // fails the test, so a misspelt item name cannot pass unnoticed.
        picker.SelectedIndex = picker.Items.IndexOf(itemName);
        Assert.NotEqual(-1, picker.SelectedIndex);
    });

    /// <summary>
    /// Reads the element's own IsVisible flag on the session thread, so a control inside a hidden
    /// parent can still report true.
    /// </summary>
    private static Task<bool> Visible(Element root, string name) => AppSession.Run(() => AppSession.Find<VisualElement>(root, name).IsVisible);

    private static async Task AnswerAlert(string message)
    {
        // Waits for the next host dialog and requires the message to equal one of its texts
        // exactly, not merely appear inside one, before pressing OK.
        HostDialog dialog = await AppSession.Dialog();
        Assert.Contains(message, dialog.Texts);
        dialog.Press(ENST.Resources.COMMON_Button_OK);
    }

    /// <summary>
    /// Opens the profile editor as the network-setting page does (the profile selected in the
    /// profile store, as a new entry or an existing one, and PageManager set) and returns its view.
    /// </summary>
    private static async Task<NwstSettingMainView> OpenProfile(NwstBox inProfile = null, bool inIsNew = true)
    {
        await AppSession.Run(() =>
        {
            // A setting named SET is selected before the profile, matching the state the
            // network-setting page leaves when it opens the editor.
            DataManager.Instance.SettingDataStore.Select(new SettingData { Name = "SET" });
            if (inIsNew)
            {
                // A new profile goes in through SelectNewData and defaults to one named Net; an
                // existing profile is selected as it stands.
                DataManager.Instance.NwstBoxDataStore.SelectNewData(inProfile ?? new NwstBox { Nmme = "Net" });
            }
            else
            {
                DataManager.Instance.NwstBoxDataStore.Select(inProfile);
            }
            // The editor reads these on open. The edit test later expects NextPage to be
            // PAGE_NETWORK again after saving.
            PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_NWST;
            PageManager.Instance.ParentPage = PageManager.PAGE_TYPE.PAGE_NETWORK;
            PageManager.Instance.IsNwstSettingNew = inIsNew;
            // PushAsync is not awaited inside Run; Shown on the next line is what waits until the
            // page is actually current.
            AppSession.Navigation.PushAsync(new NwstSettingMainPage());
        });
        return ViewOf<NwstSettingMainView>(await AppSession.Shown<NwstSettingMainPage>());
    }

    /// <summary>
    /// After the editor saves, the store's selected entry is the saved profile, so tests read it
    /// only once the editor page has gone.
    /// </summary>
    private static NwstBox Saved() => DataManager.Instance.NwstBoxDataStore.SelectedData;

    /// <summary>
    /// The view model's working copy, which the TCP/IP and wireless pages write into before the
    /// editor itself saves.
    /// </summary>
    private static NwstBox Editing(NwstSettingMainView view) => ((NwstSettingViewModel)view.BindingContext).EditingItem;

    [Fact]
    public async Task ProfileIsCreatedFromTheWizardsSecondStep()
    {
        // Disposing the session at the end of the test closes the app, so each fact starts from an
        // empty store.
        using var app = AppSession.Start();
        var top = await AppSession.Run(() => AppSession.CurrentPage);
        await AppSession.Press(((ContentPage)top).Content, "NewButton");
        var wizard = ViewOf<NetworkSettingWizardMainView>(await AppSession.Shown<NetworkSettingWizardMainPage>());

        // Step 1: a new transfer setting.
        await AppSession.Press(wizard, "Btn_NewCreate");
        // Step 1 is the transfer-setting editor; its FTP fields are filled with valid values so
        // that saving returns to the wizard.
        var acts = await AppSession.Shown<ActsEdit.ActsEditMainPage>();
        await AppSession.Type(acts, "FTPServerName_Entry", "127.0.0.1");
        await AppSession.Type(acts, "FTPServerPort_Entry", "21");
        await AppSession.Type(acts, "FTPFolderPath_Entry", "photos");
        await AppSession.Type(acts, "FTPUserName_Entry", "cam");
        await AppSession.Type(acts, "FTPUserPass_Entry", "secret");
        await AppSession.Press(acts, "SaveButton");
        await AppSession.Shown<NetworkSettingWizardMainPage>();

        // Step 2: a new profile, cancelled once: the wizard stays at step 2 and keeps no profile.
        await AppSession.Press(wizard, "Btn_NewCreate");
        var view = ViewOf<NwstSettingMainView>(await AppSession.Shown<NwstSettingMainPage>());
        await AppSession.Press(view, "CancelButton");
        await AppSession.Shown<NetworkSettingWizardMainPage>();
        // Cancelling a new profile adds nothing to the profile store.
        Assert.Equal(0, await AppSession.Run(() => DataManager.Instance.NwstBoxDataStore.DataList.Count));

        await AppSession.Press(wizard, "Btn_NewCreate");
        view = ViewOf<NwstSettingMainView>(await AppSession.Shown<NwstSettingMainPage>());
        // A new profile is offered three interfaces: wired, built-in wireless, and the bonding
        // label produced by NetworkInterface.NetworkIFString.
        Assert.Equal(new[] { ENST.Resources.NwstSetting_Picker_Choise_NWInterface_Ether, ENST.Resources.NwstSetting_Picker_Choise_NWInterface_InWireless, NetworkInterface.NetworkIFString(NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_ETHER_WIRELESS_BONDING) },
            await AppSession.Run(() => AppSession.Find<Picker>(view, "InterfacePicker").Items.ToList()));
        Assert.Equal(new[] { ENST.Resources.WirelessLANSetting_Choise_Connection_Infra, ENST.Resources.WirelessLANSetting_Choise_Connection_CameraAP_Manual },
            await AppSession.Run(() => AppSession.Find<Picker>(view, "ConnectMethodPicker").Items.ToList()));
        // The default interface is wired, so the wireless form starts hidden.
        Assert.False(await Visible(view, "Wireless_Form"));

        // A name with a space is refused.
        await AppSession.Type(view, "NwstName_Entry", "my net");
        // The error message is set as soon as the text is typed, before any save is attempted.
        Assert.Equal(ENST.Resources.COMMON_Msg_Invalid_Input, await AppSession.Run(() => ((NwstSettingViewModel)view.BindingContext).NwstNameErrMsg));
        await AppSession.Press(view, "SaveButton");
        // Save is refused with an alert, and the editor stays open for the next edit.
        await AnswerAlert(ENST.Resources.COMMON_Msg_CannotSaveMsg);

        // Wireless without a wireless setting is refused; the camera's access point gets its preset.
        await AppSession.Type(view, "NwstName_Entry", "Studio");
        await Pick(view, "InterfacePicker", ENST.Resources.NwstSetting_Picker_Choise_NWInterface_InWireless);
        Assert.True(await Visible(view, "Wireless_Form"));
        await Pick(view, "ConnectMethodPicker", ENST.Resources.WirelessLANSetting_Choise_Connection_CameraAP_Manual);
        var editing = await AppSession.Run(() => Editing(view));
        // Choosing the camera's access point switches the working copy to manual IPv4 addressing.
        Assert.Equal(NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_MANUAL, editing.Ipv4.Ipat);
        await AppSession.Press(view, "SaveButton");
        // The refusal names the missing part as the wireless LAN label followed by ": " and the
        // not-set text.
        await AnswerAlert(ENST.Resources.NwstSetting_Label_NwstSetting_WirelessLAN_Setting + ": " + ENST.Resources.COMMON_Label_NotSet);

        // Wired LAN gets its preset (automatic address, no DNS) and saves.
        await Pick(view, "InterfacePicker", ENST.Resources.NwstSetting_Picker_Choise_NWInterface_Ether);
        Assert.False(await Visible(view, "Wireless_Form"));
        // Back on wired, nothing else is required, so the save returns straight to the wizard.
        await AppSession.Press(view, "SaveButton");
        await AppSession.Shown<NetworkSettingWizardMainPage>();

        var saved = await AppSession.Run(Saved);
        Assert.Equal("Studio", saved.Nmme);
        Assert.Equal(NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_ETHER, saved.Nmtd);
        // The wired preset gives a DHCP client address and no DNS.
        Assert.Equal(NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_DHCP_CLIENT, saved.Ipv4.Ipat);
        Assert.Equal(NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_NO_USE, saved.Ipv4.Dnss);
        // The wizard took the profile and moved on to its last step.
        Assert.Equal("Studio", await AppSession.Run(() => DataManager.Instance.EditingNset.NwstBox[0].Nmme));
        // Btn_Complete is visible only at the wizard's last step.
        Assert.True(await Visible(wizard, "Btn_Complete"));
    }

    [Fact]
    public async Task ProfileIsEditedFromTheNetworkSettingPage()
    {
        using var app = AppSession.Start();
        // The existing profile uses built-in wireless, with SSID Home and manual DNS, so the test
        // can check that both survive the edit.
        var profile = new NwstBox { Nmme = "Old", Nmtd = NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_BUILT_IN_WIRELESS };
        profile.Wset.SSID = "Home";
        profile.Ipv4.Dnss = NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_MANUAL;
        // The profile is selected in the store before OpenProfile selects it again for editing.
        await AppSession.Run(() => DataManager.Instance.NwstBoxDataStore.Select(profile));
        var view = await OpenProfile(profile, false);

        // An existing profile is offered only its own interface and connection type, keeps its
        // TCP/IP settings and has its wireless setting.
        Assert.Equal(new[] { ENST.Resources.NwstSetting_Picker_Choise_NWInterface_InWireless }, await AppSession.Run(() => AppSession.Find<Picker>(view, "InterfacePicker").Items.ToList()));
        Assert.Equal(new[] { ENST.Resources.WirelessLANSetting_Choise_Connection_Infra }, await AppSession.Run(() => AppSession.Find<Picker>(view, "ConnectMethodPicker").Items.ToList()));
        await AppSession.Type(view, "NwstName_Entry", "New");
        // A wireless-only profile's TCP/IP page offers Auto and Manual, and saving it unchanged keeps the address mode.
        await AppSession.Press(view, "TCPIPButton");
        var tcpip = await AppSession.Shown<TCPIPSettingMainPage>();
        // Because the profile is wireless-only, the TCP/IP page offers just Auto and Manual for
        // the IPv4 address.
        Assert.Equal(new[] { ENST.Resources.TCPIPSetting_Choise_Auto, ENST.Resources.TCPIPSetting_Choise_Manual }, await AppSession.Run(() => AppSession.Find<Picker>(tcpip, "Ipv4AutoOrManualPicker").Items.ToList()));
        await AppSession.Press(tcpip, "SaveButton");
        await AppSession.Shown<NwstSettingMainPage>();
        await AppSession.Press(view, "SaveButton");
        // The test waits only until the editor has left; which page comes next is checked through
        // PageManager below.
        await AppSession.Until(() => AppSession.CurrentPage is not NwstSettingMainPage);

        // Saving an existing profile updates it in place, so exactly one entry remains in the
        // list.
        var saved = Assert.Single(await AppSession.Run(() => DataManager.Instance.NwstBoxDataStore.DataList.ToList()));
        // Only the name changed; the SSID and manual DNS are kept, and the address mode stays DHCP
        // client.
        Assert.Equal(("New", "Home", NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_MANUAL, NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_DHCP_CLIENT), (saved.Nmme, saved.Wset.SSID, saved.Ipv4.Dnss, saved.Ipv4.Ipat));
        Assert.False(PageManager.Instance.IsNwstSettingCancel);
        Assert.Equal(PageManager.PAGE_TYPE.PAGE_NETWORK, PageManager.Instance.NextPage);
    }

    [Fact]
    public async Task TcpIpPageShowsItsSectionsChecksAddressesAndSavesIntoTheProfile()
    {
        using var app = AppSession.Start();
        var view = await OpenProfile();
        await AppSession.Press(view, "TCPIPButton");
        var page = await AppSession.Shown<TCPIPSettingMainPage>();
        // The view model is taken from the view so that its validation messages can be read
        // directly.
        var vm = await AppSession.Run(() => (TCPIPSettingViewModel)ViewOf<TCPIPSettingMainView>(page).BindingContext);

        // A new wired profile: automatic address and DNS, no IPv6.
        Assert.False(await Visible(page, "IPv4_IPSetting"));
        Assert.False(await Visible(page, "IPv4DNSSetting"));
        Assert.False(await Visible(page, "IPv6_Frame"));

        // A manual address shows its fields and, with no automatic DNS left, the DNS address.
        await Pick(page, "Ipv4AutoOrManualPicker", ENST.Resources.TCPIPSetting_Choise_Manual);
        Assert.True(await Visible(page, "IPv4_IPSetting"));
        Assert.True(await Visible(page, "IPv4DNSSetting"));
        // The last octet, 256, is outside 0 to 255, so the address is rejected.
        await AppSession.Type(page, "Ipv4Adr_Entry", "127.0.0.256");
        Assert.Equal(ENST.Resources.COMMON_Msg_Invalid_Input, await AppSession.Run(() => vm.Ipv4AdrInvalidMessage));
        await AppSession.Press(page, "SaveButton");
        // This page refuses with the CannotSaveTitle text, unlike the editor, which uses
        // CannotSaveMsg.
        await AnswerAlert(ENST.Resources.COMMON_Msg_CannotSaveTitle);
        await AppSession.Type(page, "Ipv4Adr_Entry", "127.0.0.1");
        // With manual addressing the DNS address is shown, so a primary DNS address is filled in
        // as well.
        await AppSession.Type(page, "Ipv4Pdns_Entry", "127.0.0.1");
        // A valid address resets the message to an empty string.
        Assert.Equal("", await AppSession.Run(() => vm.Ipv4AdrInvalidMessage));

        // IPv6 in use shows its section; a manual IPv6 address shows address, prefix and gateway.
        await Pick(page, "Ipv6UsePicker", ENST.Resources.COMMON_Picker_Choise_Use);
        Assert.True(await Visible(page, "IPv6_Frame"));
        Assert.False(await Visible(page, "IPv6_IPSetting"));
        await Pick(page, "Ipv6AutoOrManualPicker", ENST.Resources.COMMON_Picker_Choise_Manual);
        Assert.True(await Visible(page, "IPv6_IPSetting"));
        Assert.True(await Visible(page, "IPv6DNSSetting"));
        await AppSession.Type(page, "Ipv6Adr_Entry", "::1");
        // A prefix of 129 is rejected; the prefix theory below accepts 1 to 128.
        await AppSession.Type(page, "Ipv6pf_Entry", "129");
        Assert.Equal(ENST.Resources.COMMON_Msg_Invalid_Input, await AppSession.Run(() => vm.Ipv6V6pfInvalidMessage));
        await AppSession.Press(page, "SaveButton");
        await AnswerAlert(ENST.Resources.COMMON_Msg_CannotSaveTitle);
        await AppSession.Type(page, "Ipv6pf_Entry", "48");
        await AppSession.Type(page, "Ipv6gw_Entry", "::1");
        // Gateway and DNS are filled in so that the second save on this page goes through.
        await AppSession.Type(page, "Ipv6pd_Entry", "::1");
        await AppSession.Press(page, "SaveButton");
        await AppSession.Shown<NwstSettingMainPage>();

        // The profile editor took what the page saved, and saves it into the profile list.
        await AppSession.Press(view, "SaveButton");
        await AppSession.Until(() => AppSession.CurrentPage is not NwstSettingMainPage);
        var saved = await AppSession.Run(Saved);
        Assert.Equal(NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_MANUAL, saved.Ipv4.Ipat);
        // The address is stored as bytes, so it is converted back to text for the comparison.
        Assert.Equal("127.0.0.1", NetworkCommonUtil.ConvertIPv4ByteToStr(saved.Ipv4.Ipad));
        Assert.Equal(NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_MANUAL, saved.Ipv4.Dnss);
        Assert.True(saved.V6us);
        Assert.True(saved.Ipv6.Ivms);
        // The prefix is stored as an unsigned number, hence 48u in the expected tuple.
        Assert.Equal(("::1", 48u, "::1"), (saved.Ipv6.V6ad, saved.Ipv6.V6pf, saved.Ipv6.V6pd));
    }

    [Fact]
    public async Task WirelessLanPageShowsItsFormsChecksSsidAndKeyAndSavesIntoTheProfile()
    {
        using var app = AppSession.Start();
        var view = await OpenProfile();
        await Pick(view, "InterfacePicker", ENST.Resources.NwstSetting_Picker_Choise_NWInterface_InWireless);
        await AppSession.Press(view, "WirelessLANButton");
        var page = await AppSession.Shown<WirelessLANSettingMainPage>();
        // The wireless view is found by its name rather than through ViewOf.
        var vm = await AppSession.Run(() => (WirelessLanSettingViewModel)AppSession.Find<View>(page, "WirelessLANSettingMainView").BindingContext);

        // Infrastructure: SSID with search and authentication; open authentication asks for the
        // encryption, and a key only with WEP.
        foreach (string form in new[] { "SSID_Form", "SSID_Button_Search", "Auth_Form", "Encryption_Form" })
        {
            // The form name is passed as the assert message so that a failure says which form was
            // hidden.
            Assert.True(await Visible(page, form), form);
        }
        Assert.False(await Visible(page, "Channel_Form"));
        Assert.False(await Visible(page, "Pass_Form"));
        // With open authentication, choosing WEP brings up the key index and key.
        await Pick(page, "Crtp_Picker", ENST.Resources.WirelessLANSetting_Choise_Encryption_WEP);
        Assert.True(await Visible(page, "KeyIndex_Form"));
        Assert.True(await Visible(page, "Pass_Form"));
        // WPA/WPA2/WPA3 Personal hides the encryption choice and key index but still asks for a
        // key.
        await Pick(page, "Wnau_Picker", ENST.Resources.WirelessLANSetting_Choise_NWAuth_WPAWPA2WPA3Personal);
        Assert.False(await Visible(page, "Encryption_Form"));
        Assert.False(await Visible(page, "KeyIndex_Form"));
        Assert.True(await Visible(page, "Pass_Form"));

        // A shared key is WEP: key index and key, checked as WEP keys; the SSID is 1 to 32 characters.
        await Pick(page, "Wnau_Picker", ENST.Resources.WirelessLANSetting_Choise_NWAuth_Shared);
        Assert.True(await Visible(page, "KeyIndex_Form"));
        // Eight characters is not a WEP length; the theory below accepts 5 or 13 ASCII characters,
        // or 10 or 26 hex digits.
        await AppSession.Type(page, "Pass_Entry", "abcdefgh");
        Assert.Equal(ENST.Resources.COMMON_Msg_Invalid_Input, await AppSession.Run(() => vm.PassKeyInvalidMessage));
        // 33 characters is one more than the 32 an SSID may have.
        await AppSession.Type(page, "SSID_Entry", new string('s', 33));
        Assert.Equal(ENST.Resources.COMMON_Msg_Invalid_Input, await AppSession.Run(() => vm.SSIDInvalidMessage));
        await AppSession.Press(page, "SaveButton");
        await AnswerAlert(ENST.Resources.COMMON_Msg_CannotSaveTitle);
        await AppSession.Type(page, "SSID_Entry", "Office 2F");
        // Ten hex digits are a valid WEP key and are recorded as HEX_10, as checked below.
        await AppSession.Type(page, "Pass_Entry", "0123456789");
        // The key index item "3" is stored as the number 3.
        await Pick(page, "Ewki_Picker", "3");
        await AppSession.Press(page, "SaveButton");
        await AppSession.Shown<NwstSettingMainPage>();
        var wset = await AppSession.Run(() => Editing(view).Wset);
        Assert.Equal(("Office 2F", NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_SHARED, NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_WEP),
            (wset.SSID, wset.Wnau, wset.Wnab.Crtp));
        Assert.Equal(("0123456789", NETWORK_KEY_CHAR_TYPE_N.NETWORK_KEY_CHAR_TYPE_HEX_10, 3u), (wset.Wnab.Ekey, wset.Wnab.Ekct, wset.Wnab.Ewki));

        // The camera's own access point set by hand: SSID without search, channel and encryption;
        // AES asks for an 8-character key.
        await Pick(view, "ConnectMethodPicker", ENST.Resources.WirelessLANSetting_Choise_Connection_CameraAP_Manual);
        await AppSession.Press(view, "WirelessLANButton");
        page = await AppSession.Shown<WirelessLANSettingMainPage>();
        Assert.False(await Visible(page, "SSID_Button_Search"));
        Assert.False(await Visible(page, "Auth_Form"));
        Assert.True(await Visible(page, "Channel_Form"));
        Assert.False(await Visible(page, "Pass_Form"));
        await Pick(page, "Crtp_Picker", ENST.Resources.WirelessLANSetting_Choise_Encryption_AES);
        Assert.True(await Visible(page, "Pass_Form"));
        // The item "6 ch" is stored as channel 6.
        await Pick(page, "Nwch_Picker", "6 ch");
        // An AES key of 8 characters is accepted and recorded as the ASCII_8_TO_63 key type.
        await AppSession.Type(page, "Pass_Entry", "abcd1234");
        await AppSession.Press(page, "SaveButton");
        await AppSession.Shown<NwstSettingMainPage>();

        await AppSession.Press(view, "SaveButton");
        await AppSession.Until(() => AppSession.CurrentPage is not NwstSettingMainPage);
        wset = await AppSession.Run(() => Saved().Wset);
        Assert.Equal((NETWORK_WIRELESS_CONNECTION_N.NETWORK_WIRELESS_CONNECTION_MICRO_AP_MANUAL, 6u, NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_AES),
            (wset.Ctyp, wset.Nwch, wset.Wnab.Crtp));
        Assert.Equal(("abcd1234", NETWORK_KEY_CHAR_TYPE_N.NETWORK_KEY_CHAR_TYPE_ASCII_8_TO_63), (wset.Wnab.Ekey, wset.Wnab.Ekct));
    }

    [Fact]
    public async Task NearbyWifiScanFillsTheSsidOrSaysWhyItFoundNone()
    {
        using var app = AppSession.Start();
        var view = await OpenProfile();
        await Pick(view, "InterfacePicker", ENST.Resources.NwstSetting_Picker_Choise_NWInterface_InWireless);
        await AppSession.Press(view, "WirelessLANButton");
        var page = await AppSession.Shown<WirelessLANSettingMainPage>();
        try
        {
            // An empty list makes the scan find nothing, so the page shows its no-data dialog.
            SetNativeEnv("ENST_SIM_WIFI", "", 1);
            await AppSession.Press(page, "SSID_Button_Search");
            HostDialog none = await AppSession.Dialog();
            Assert.Equal(new[] { ENST.Resources.WirelessLANSetting_Msg_NearSSID, "The native Wi-Fi scan returned no data." }, none.Texts);

            // The variable is changed before Retry is pressed, so the next scan sees two SSIDs
            // separated by a semicolon.
            SetNativeEnv("ENST_SIM_WIFI", "Home;Office 2F", 1);
            none.Press(ENST.Resources.COMMON_Button_SearchRetry);
            HostDialog list = await AppSession.Dialog();
            // The first two buttons are the SSIDs in scan order; any buttons after them are
            // ignored.
            Assert.Equal(new[] { "Home", "Office 2F" }, list.Buttons.Take(2));
            list.Press("Office 2F");
            // Picking an SSID fills the entry, and Until polls until the text arrives.
            await AppSession.Until(() => AppSession.Find<Entry>(page, "SSID_Entry").Text == "Office 2F");
        }
        finally
        {
            // Runs even after a failed assert, so later tests in the App collection do not see the
            // two-SSID list.
            SetNativeEnv("ENST_SIM_WIFI", "", 1);
        }
    }

    /// <summary>
    /// The WEP rows check lengths 5 and 13 for any characters and 10 and 26 for hex digits; a
    /// non-hex character at length 10 or a length of 6 fails. WPA needs at least 8 characters and
    /// allows spaces but not '|'. AES accepts only exactly 8, and rejects '~'.
    /// </summary>
    [Theory]
    [InlineData("IPv4", "127.0.0.1", true)]
    [InlineData("IPv4", "127.0.0.256", false)]
    [InlineData("IPv4", "127.0.0", false)]
    [InlineData("IPv4", "127.0.0.a", false)]
    [InlineData("IPv6", "::1", true)]
    [InlineData("IPv6", "::ffff:127.0.0.1", true)]
    [InlineData("IPv6", "127.0.0.1", false)]
    [InlineData("IPv6", "::1::", false)]
    [InlineData("IPv6", "0000:0000:0000:0000:0000:0000:0000:00001", false)]
    [InlineData("prefix", "1", true)]
    [InlineData("prefix", "128", true)]
    [InlineData("prefix", "0", false)]
    [InlineData("prefix", "129", false)]
    [InlineData("prefix", "x", false)]
    [InlineData("WEP", "abcde", true)]
    [InlineData("WEP", "abcdefghijklm", true)]
    [InlineData("WEP", "0123456789", true)]
    [InlineData("WEP", "0123456789abcdefABCDEF0123", true)]
    [InlineData("WEP", "012345678g", false)]
    [InlineData("WEP", "abcdef", false)]
    [InlineData("WPA", "abcdefgh", true)]
    [InlineData("WPA", "abc def ghi", true)]
    [InlineData("WPA", "abcdefg", false)]
    [InlineData("WPA", "abcdefg|", false)]
    [InlineData("AES", "abcdefgh", true)]
    [InlineData("AES", "abcdefghi", false)]
    [InlineData("AES", "abcdef~h", false)]
    public void AddressAndKeyRules(string rule, string text, bool valid)
    {
        // Any rule name not listed falls through to the AES check, so the AES rows need no arm of
        // their own.
        bool result = rule switch
        {
            "IPv4" => NetworkCommonUtil.ConvertIPv4StrToByte(text) != null,
            "IPv6" => NetworkCommonUtil.CheckIPv6Str(text),
            "prefix" => NetworkCommonUtil.ConvertIPv6NetworkPrefixLength(text) != -1,
            "WEP" => NetworkCommonUtil.CheckPasswordWEP(text),
            "WPA" => NetworkCommonUtil.CheckPasswordTKIP_AES_Mixed(text),
            _ => NetworkCommonUtil.CheckPasswordAES(text),
        };
        // Only the boolean outcome is compared; a null from the IPv4 conversion or -1 from the
        // prefix conversion counts as invalid.
        Assert.Equal(valid, result);
    }

    /// <summary>
    /// 63 characters of any kind pass. At 64 only hex digits pass, so 'f' is accepted and 'g' is
    /// not, and 65 fails whatever the character.
    /// </summary>
    [Theory]
    [InlineData(63, 'a', true)]
    [InlineData(64, 'f', true)]
    [InlineData(64, 'g', false)]
    [InlineData(65, 'a', false)]
    public void WpaKeyLengthRule(int length, char c, bool valid) => Assert.Equal(valid, NetworkCommonUtil.CheckPasswordTKIP_AES_Mixed(new string(c, length)));
}
