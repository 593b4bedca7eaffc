/*
 * Tests the FTP setting part of the transfer-setting editor: which forms each picker shows and
 * which fields it resets, the per-field checks, and what saving or cancelling leaves in the
 * transfer-setting store. The screen tests reach the editor through NetworkPage: top screen,
 * network page, then the button that opens the editor. They act on it through AppSession. The rule
 * tests need no session. They create an FtpSettingViewModel, set one input property, call its
 * CheckAndSet method and compare the matching message, where an empty message means the input was
 * accepted.
 */
using ENST.ActsEdit;
using ENST.FTPSetting;
using ENST.NetworkSetting;
using static DotnetEdsNIFParse.NIFParseWrap;

namespace ENST.Tests;

[Collection("App")]
public class FtpSettingTests
{
    /// <summary>
    /// The one message every failed check here is expected to set. The two-byte password text is
    /// the only other case.
    /// </summary>
    private static readonly string Invalid = ENST.Resources.COMMON_Msg_Invalid_Input;

    /// <summary>Opens the transfer-setting editor from the network page's button on a setting holding site A.</summary>
    private static async Task<ActsEditMainPage> Editor(string button, ActsBox a)
    {
        // Site A ends up twice: NetworkPage.Setting stores a copy of it in the setting, while Open
        // puts the object itself into the transfer-setting store.
        var page = await NetworkPage.Open(NetworkPage.Setting(a), a);
        return await NetworkPage.Editor(page, button);
    }

    private static Task<string> Text(Element root, string name) => AppSession.Run(() => root.FindByName<Entry>(name).Text);

    /// <summary>
    /// Lists the server of every entry in the transfer-setting store, so a test can see whether
    /// save or cancel changed the store.
    /// </summary>
    private static List<string> StoredServers() => DataManager.Instance.ActsBoxDataStore.DataList.Select(s => s.CurrentActsModeContainer.Ftfs.Ftsn).ToList();

    [Fact]
    public async Task PickersShowAndHideTheFormsAndResetTheFields()
    {
        using var app = AppSession.Start();
        var ftp = NetworkPage.Ftp(await Editor("NewActs_Button", NetworkPage.Site("A", "a.example")));
        // Shown joins the names of the visible forms in this fixed order, so one string comparison
        // checks all six at once.
        string[] forms = { "FTP_PassiveMode_Form", "FTP_UserSetting_Form", "FTP_ProxySetting_Form", "FTPS_TrustConfirm_Form", "SFTP_UserName_Form", "SFTP_UserPass_Form" };
        Task<string> Shown() => AppSession.Run(() => string.Join(" ", forms.Where(f => ftp.FindByName<View>(f).IsVisible)));
        // Picks the mode by its enum value rather than by index, so the order of picker items does
        // not matter.
        Task PickMode(NETWORK_FTPS_MODE_N mode) => NetworkPage.Pick(ftp, "FtpmPicker", m => ((FtpMode)m).Value == mode);

        // A new entry starts in FTP mode, showing the passive-mode, user and proxy forms.
        Assert.Equal("FTP_PassiveMode_Form FTP_UserSetting_Form FTP_ProxySetting_Form", await Shown());
        // SFTP shows only its own user and password forms. It also resets the port to 22 and the
        // data-connection picker to active.
        await PickMode(NETWORK_FTPS_MODE_N.NETWORK_FTPS_MODE_SFTP);
        Assert.Equal("SFTP_UserName_Form SFTP_UserPass_Form", await Shown());
        Assert.Equal("22", await Text(ftp, "FTPServerPort_Entry"));
        Assert.Equal(NETWORK_FTP_MODE_N.NETWORK_FTP_MODE_ACTIVE, await AppSession.Run(() => ((PassiveMode)ftp.FindByName<Picker>("FttmPicker").SelectedItem).Value));
        // An SFTP user is typed so the next switch can show that the field gets cleared.
        await AppSession.Type(ftp, "SFTPUserName_Entry", "suser");

        // FTPS drops the proxy form, adds the trust form, sets the port to 21 and clears the SFTP
        // user typed above.
        await PickMode(NETWORK_FTPS_MODE_N.NETWORK_FTPS_MODE_FTPS);
        Assert.Equal("FTP_PassiveMode_Form FTP_UserSetting_Form FTPS_TrustConfirm_Form", await Shown());
        Assert.Equal("21", await Text(ftp, "FTPServerPort_Entry"));
        Assert.Equal("", await Text(ftp, "SFTPUserName_Entry"));
        // The certificate file button is shown only while the trust choice is off. Trusting the
        // server makes the file unnecessary.
        await NetworkPage.Pick(ftp, "FstsPicker", t => ((FtpsTrust)t).Value == NETWORK_FTPS_TRUST_N.NETWORK_FTPS_TRUST_TRUE);
        Assert.False(await AppSession.Run(() => ftp.FindByName<Button>("FTPS_CertReferButton").IsVisible));
        await NetworkPage.Pick(ftp, "FstsPicker", t => ((FtpsTrust)t).Value == NETWORK_FTPS_TRUST_N.NETWORK_FTPS_TRUST_FALSE);
        Assert.True(await AppSession.Run(() => ftp.FindByName<Button>("FTPS_CertReferButton").IsVisible));

        await PickMode(NETWORK_FTPS_MODE_N.NETWORK_FTPS_MODE_FTP);
        // Anonymous login hides the user name form and fills in "anonymous". Switching back to
        // login and password shows the form again with the name emptied.
        await NetworkPage.Pick(ftp, "LoginMethodPicker", l => ((CommonPickerListName)l).Name == ENST.Resources.FTPSetting_Choice_Annonymous);
        Assert.False(await AppSession.Run(() => ftp.FindByName<View>("FTP_UserName_Form").IsVisible));
        Assert.Equal("anonymous", await Text(ftp, "FTPUserName_Entry"));
        await NetworkPage.Pick(ftp, "LoginMethodPicker", l => ((CommonPickerListName)l).Name == ENST.Resources.FTPSetting_Choice_LoginPassword);
        Assert.True(await AppSession.Run(() => ftp.FindByName<View>("FTP_UserName_Form").IsVisible));
        Assert.Equal("", await Text(ftp, "FTPUserName_Entry"));

        // Turning the proxy on shows its server name form. Turning it off hides the form and
        // empties the name typed into it.
        await NetworkPage.Pick(ftp, "FpssPicker", p => ((ProxyOption)p).Value == NETWORK_PROXY_SERVER_N.NETWORK_PROXY_SERVER_USE);
        Assert.True(await AppSession.Run(() => ftp.FindByName<View>("FTP_ProxyServerName_Form").IsVisible));
        await AppSession.Type(ftp, "FTPProxyServerName_Entry", "proxy.example");
        await NetworkPage.Pick(ftp, "FpssPicker", p => ((ProxyOption)p).Value == NETWORK_PROXY_SERVER_N.NETWORK_PROXY_SERVER_NO_USE);
        Assert.False(await AppSession.Run(() => ftp.FindByName<View>("FTP_ProxyServerName_Form").IsVisible));
        Assert.Equal("", await Text(ftp, "FTPProxyServerName_Entry"));
    }

    /// <summary>
    /// Each entry's message starts empty and must read Invalid once a bad value is typed. The bad
    /// values are non-ASCII text, a non-number, a parent folder, signs refused in names and
    /// passwords, an empty proxy name, and a port above 65535.
    /// </summary>
    [Fact]
    public async Task EachEntryIsCheckedWhenItLosesFocus()
    {
        using var app = AppSession.Start();
        var ftp = NetworkPage.Ftp(await Editor("NewActs_Button", NetworkPage.Site("A", "a.example")));
        // The view model behind the view holds the messages that the loop reads.
        var vm = await AppSession.Run(() => (FtpSettingViewModel)ftp.BindingContext);
        var entries = new (string Entry, string Bad, Func<string> Message)[]
        {
            ("FTPServerName_Entry", "サーバ", () => vm.FTPServerNameInvalidMsg),
            ("FTPServerPort_Entry", "port", () => vm.FTPServerPortInvalidMsg),
            ("FTPFolderPath_Entry", "../up", () => vm.FTPFolderPathInvalidMsg),
            ("FTPUserName_Entry", "a|b", () => vm.FTPUserNameInvalidMsg),
            ("FTPUserPass_Entry", "a^b", () => vm.FTPUserPassInvalidMsg),
            ("FTPProxyServerName_Entry", "", () => vm.FTPProxyServerNameInvalidMsg),
            ("FTPProxyPortNumber_Entry", "70000", () => vm.FTPProxyServerPortInvalidMsg),
            ("SFTPUserName_Entry", "ユーザ", () => vm.SFTPUserNameInvalidMsg),
            ("SFTPUserPass_Entry", "a`b", () => vm.SFTPUserPassInvalidMsg),
        };
        foreach (var (entry, bad, message) in entries)
        {
            Assert.Equal("", await AppSession.Run(message));
            await AppSession.Type(ftp, entry, bad);
            // The entry name is passed as the failure message, so a failing case names its field.
            Assert.True(Invalid == await AppSession.Run(message), entry);
        }
    }

    [Fact]
    public void PortIsANumberFrom0To65535()
    {
        var vm = new FtpSettingViewModel();
        // 0 and 65535 are the bounds. 65536, a negative number, trailing letters and empty input
        // are all refused.
        foreach (var (port, ok) in new[] { ("0", true), ("65535", true), ("65536", false), ("-1", false), ("21a", false), ("", false) })
        {
            vm.InputFTPServerPort = port;
            vm.CheckAndSetFTPServerPort();
            Assert.True((ok ? "" : Invalid) == vm.FTPServerPortInvalidMsg, port);
        }
        // Leading zeros are accepted, and the check writes the normalised value back: "0021"
        // becomes "21".
        vm.InputFTPServerPort = "0021";
        vm.CheckAndSetFTPServerPort();
        Assert.Equal("21", vm.InputFTPServerPort);
    }

    [Fact]
    public void FolderPathIsLettersDigitsAndFewSignsWithoutDotFolders()
    {
        var vm = new FtpSettingViewModel();
        // The length limit is 127 characters and 128 is refused. Spaces, parentheses, underscores,
        // brackets and hyphens are allowed. Empty input, dot folders, any dot and non-ASCII
        // letters are refused.
        var paths = new[]
        {
            ("/", true), ("/photos/2024", true), ("/a b/(1)_[x]-", true), (new string('a', 127), true),
            (new string('a', 128), false), ("", false), ("a/./b", false), ("../up", false), ("/a.b", false), ("/写真", false),
        };
        foreach (var (path, ok) in paths)
        {
            vm.InputFtpFolderPath = path;
            vm.CheckAndSetFTPFolderPath();
            Assert.True((ok ? "" : Invalid) == vm.FTPFolderPathInvalidMsg, path);
        }
    }

    [Fact]
    public void PasswordsAreAsciiAndTwoByteTextHasItsOwnMessage()
    {
        var vm = new FtpSettingViewModel();
        string twoByte = ENST.Resources.COMMON_Msg_Error_InputPassword_2byte_short;
        // Pins the resource to its English wording, which also keeps the two-byte message distinct
        // from Invalid.
        Assert.Contains("one-byte", twoByte);
        // FTP and SFTP passwords follow the same rules. Space and '!' are accepted, Japanese text
        // gets the two-byte message, and '^' and empty input are refused.
        foreach (var (password, message) in new[] { ("se cret!", ""), ("パスワード", twoByte), ("a^b", Invalid), ("", Invalid) })
        {
            vm.InputFtpUserPass = password;
            vm.CheckAndSetFTPUserPass();
            Assert.Equal(message, vm.FTPUserPassInvalidMsg);
            vm.InputSFTPUserPassword = password;
            vm.CheckAndSetSFTPUserPass();
            Assert.Equal(message, vm.SFTPUserPassInvalidMsg);
        }
    }

    [Fact]
    public async Task SaveRefusesMissingFieldsAndStoresTheSetting()
    {
        using var app = AppSession.Start();
        var editor = await Editor("NewActs_Button", NetworkPage.Site("A", "a.example"));
        var ftp = NetworkPage.Ftp(editor);

        // Saving an empty new entry shows the cannot-save dialog. After OK the editor stays
        // current.
        await AppSession.Press(editor, "SaveButton");
        var dialog = await AppSession.Dialog();
        Assert.Contains(ENST.Resources.COMMON_Msg_CannotSaveTitle, dialog.Texts);
        dialog.Press(ENST.Resources.COMMON_Button_OK);
        Assert.IsType<ActsEditMainPage>(await AppSession.Run(() => AppSession.CurrentPage));

        await AppSession.Type(ftp, "FTPServerName_Entry", "new.example");
        await AppSession.Type(ftp, "FTPServerPort_Entry", "2121");
        await AppSession.Type(ftp, "FTPFolderPath_Entry", "/up");
        await AppSession.Type(ftp, "FTPUserName_Entry", "user");
        await AppSession.Type(ftp, "FTPUserPass_Entry", "pass");
        // With the server, port, folder, user and password filled in, Save returns to the network
        // page.
        await AppSession.Press(editor, "SaveButton");
        await AppSession.Shown<NetworkSettingMainPage>();
        // The new entry is found at index 0, ahead of site A, and the next line checks that the
        // store now holds both.
        FtfsBox saved = DataManager.Instance.ActsBoxDataStore.DataList[0].CurrentActsModeContainer.Ftfs;
        Assert.Equal(("new.example", "2121", "/up", "user", "pass"), (saved.Ftsn, saved.Ftsp, saved.Ftfp, saved.Ftun, saved.Ftup));
        Assert.Equal(2, DataManager.Instance.ActsBoxDataStore.DataList.Count);
    }

    /// <summary>
    /// Cancelling an edit keeps the stored server unchanged. Cancelling a new entry adds nothing to
    /// the store.
    /// </summary>
    [Fact]
    public async Task CancelLeavesTheTransferSettingsUnchanged()
    {
        using var app = AppSession.Start();
        var a = NetworkPage.Site("A", "a.example");
        var page = await NetworkPage.Open(NetworkPage.Setting(a), a);
        var editor = await NetworkPage.Editor(page, "EditPrimary_Button");
        await AppSession.Type(NetworkPage.Ftp(editor), "FTPServerName_Entry", "changed.example");
        await AppSession.Press(editor, "CancelButton");
        await AppSession.Shown<NetworkSettingMainPage>();
        Assert.Equal(new[] { "a.example" }, StoredServers());

        editor = await NetworkPage.Editor(page, "NewActs_Button");
        await AppSession.Press(editor, "CancelButton");
        await AppSession.Shown<NetworkSettingMainPage>();
        Assert.Equal(new[] { "a.example" }, StoredServers());
    }

    /// <summary>
    /// Saving an FTPS site without touching any field keeps both its ciphered data-connection
    /// choice and its stored password.
    /// </summary>
    [Fact]
    public async Task AnUnchangedSettingIsSavedWithItsCipherAndPassword()
    {
        using var app = AppSession.Start();
        var a = NetworkPage.Site("A", "a.example");
        a.CurrentActsModeContainer.Ftpm = NETWORK_FTPS_MODE_N.NETWORK_FTPS_MODE_FTPS;
        a.CurrentActsModeContainer.Fsfs.Fsdc = NETWORK_FTPS_DATA_N.NETWORK_FTPS_DATA_CIPHER;
        a.CurrentActsModeContainer.Ftfs.Ftun = "user";
        a.CurrentActsModeContainer.Ftfs.Ftup = "secret";
        a.CurrentActsModeContainer.Ftfs.Ftfp = "/a";
        var editor = await Editor("EditPrimary_Button", a);

        await AppSession.Press(editor, "SaveButton");
        await AppSession.Shown<NetworkSettingMainPage>();
        ActsModeContainer saved = DataManager.Instance.ActsBoxDataStore.DataList[0].CurrentActsModeContainer;
        Assert.Equal((NETWORK_FTPS_DATA_N.NETWORK_FTPS_DATA_CIPHER, "secret"), (saved.Fsfs.Fsdc, saved.Ftfs.Ftup));
    }

    /// <summary>
    /// A password loaded with the site is emptied as soon as another field changes. A password
    /// typed afterwards survives later changes and is the one saved.
    /// </summary>
    [Fact]
    public async Task AnInheritedPasswordIsBlankedOnceAnotherFieldChanges()
    {
        using var app = AppSession.Start();
        var a = NetworkPage.Site("A", "a.example");
        a.CurrentActsModeContainer.Ftfs.Ftun = "user";
        a.CurrentActsModeContainer.Ftfs.Ftup = "secret";
        a.CurrentActsModeContainer.Ftfs.Ftfp = "/a";
        var editor = await Editor("EditPrimary_Button", a);
        var ftp = NetworkPage.Ftp(editor);

        Assert.Equal("secret", await Text(ftp, "FTPUserPass_Entry"));
        await AppSession.Type(ftp, "FTPServerName_Entry", "b.example");
        Assert.Equal("", await Text(ftp, "FTPUserPass_Entry"));
        await AppSession.Type(ftp, "FTPUserPass_Entry", "new");
        await AppSession.Type(ftp, "FTPFolderPath_Entry", "/b");
        Assert.Equal("new", await Text(ftp, "FTPUserPass_Entry"));
        await AppSession.Press(editor, "SaveButton");
        await AppSession.Shown<NetworkSettingMainPage>();
        Assert.Equal("new", DataManager.Instance.ActsBoxDataStore.DataList[0].CurrentActsModeContainer.Ftfs.Ftup);
    }
}
