/*
 * Drives the transfer-setting editor's folder browser end to end against live local FTP, FTPS and
 * SFTP servers. Each test first checks with RequireServer that the needed port answers. It starts
 * an AppSession, fills the editor's fields through OpenEditor and presses the refer button. It
 * then walks the app's dialogs strictly in the order they appear: Sheet, Prompt and Alert each
 * await the next dialog and assert on it before the test presses one of its buttons. A test ends
 * by waiting until the decided folder shows in the folder path entry, or until the entry stays
 * empty when browsing fails.
 */
using System.Net.Sockets;
using System.Security.Cryptography;
using ENST;
using ENST.ActsEdit;
using ENST.FTPSetting;
using Stubs;

namespace ENST.Tests;

/// <summary>
/// Browsing the transfer server's folders from the transfer-setting editor (J11-J13), against the
/// local servers of .ci/servers.sh (vsftpd with explicit TLS on 127.0.0.1:21, OpenSSH on :22),
/// which .ci/run starts; locally run `bash .ci/servers.sh start` first.
/// </summary>
[Collection("App")]
public class FtpBrowseTests
{
    // Entries of FtpmPicker.
    const int Ftps = 0, Sftp = 1, Ftp = 2;
    /// <summary>
    /// The local servers must accept these credentials. Home is the SFTP user's home: SFTP sheets
    /// show paths under it, but the decided folder is stored relative to it, so Home + "/docs" ends
    /// up as "/docs".
    /// </summary>
    const string User = "ensttest", Pass = "ensttest-pass", Home = "/home/" + User;
    /// <summary>
    /// Folder holding the server certificate (cert.pem) and the SSH host public key that the tests
    /// read. ENST_SERVERS_DIR overrides the default.
    /// </summary>
    static readonly string ServersDir = Environment.GetEnvironmentVariable("ENST_SERVERS_DIR") ?? "/tmp/enst-servers";
    /// <summary>
    /// The sheet's create-folder button label is the resource text in angle brackets, so it must be
    /// built the same way to compare exactly against a sheet's button list.
    /// </summary>
    static readonly string NewFolder = "<" + ENST.Resources.FTPSetting_Select_CreateNewFolder + ">";
    /// <summary>
    /// Every folder sheet lists the server's folder names first, then NewFolder, Up and Decide in
    /// that order.
    /// </summary>
    static readonly string Up = ENST.Resources.COMMON_Button_UpFolder, Decide = ENST.Resources.COMMON_Button_Decide;

    /// <summary>
    /// Plain FTP in passive mode. Up at the root is refused, a folder name with a dot is refused,
    /// "raw" is created under /upload and entered, and Decide on /upload writes "/upload" into the
    /// folder path.
    /// </summary>
    [Fact]
    public async Task FtpBrowseGoesDownAndUpCreatesAFolderAndDecides()
    {
        // Fails fast with a hint instead of letting the browse end in the no-folder-list alert.
        RequireServer(21);
        // The using declaration disposes the session when the test returns or throws.
        using var app = AppSession.Start();
        FTPSettingMainView view = await OpenEditor(Ftp, "127.0.0.1", "21", passive: true);

        await AppSession.Press(view, "FTP_Refer_Button");
        // The first sheet of an FTP browse is the server root "/".
        HostDialog sheet = await Sheet("/");
        // An exact list: it holds only while the test server's root has exactly the folders docs
        // and upload.
        Assert.Equal(new[] { "docs", "upload", NewFolder, Up, Decide }, sheet.Buttons);
        // Up at the root does not navigate. It raises an alert, and after OK the same root sheet
        // comes back, which the next line awaits.
        sheet.Press(Up);
        await Alert(ENST.Resources.FTPSetting_Msg_NoUpperFolder);
        (await Sheet("/")).Press("upload");
        // A second sheet is awaited here because pressing a folder replaces the current sheet with
        // the sheet for that folder.
        sheet = await Sheet("/upload");
        // Contains, not Equal, so the check does not depend on which other folders /upload holds,
        // such as raw created below.
        Assert.Contains("videos", sheet.Buttons);
        // Creating a folder goes through a text prompt. An accepted name brings the same folder's
        // sheet back with the new folder listed.
        sheet.Press(NewFolder);
        (await Prompt()).Answer("a.b");
        // "a.b" is rejected for its dot with an alert, before the /upload sheet is shown again.
        await Alert(ENST.Resources.FTPSetting_Msg_InvalidFolderName);
        (await Sheet("/upload")).Press(NewFolder);
        (await Prompt()).Answer("raw");
        (await Sheet("/upload")).Press("raw");
        (await Sheet("/upload/raw")).Press(Up);
        (await Sheet("/upload")).Press(Decide);

        // Pressing Decide updates the entry asynchronously, so the test waits for the value
        // instead of reading it at once.
        await AppSession.Until(() => view.FindByName<Entry>("FTPFolderPath_Entry").Text == "/upload");
    }

    /// <summary>
    /// FTPS with the default trust setting. Answering No to the certificate warning ends the
    /// browse. Answering Yes retries and reaches the root. With the Trust choice picked, browsing
    /// goes to the sheets without any warning.
    /// </summary>
    [Fact]
    public async Task FtpsWithAnUntrustedCertificateAsksAndRetriesWithTheOverride()
    {
        RequireServer(21);
        using var app = AppSession.Start();
        FTPSettingMainView view = await OpenEditor(Ftps, "127.0.0.1", "21", passive: true);

        await AppSession.Press(view, "FTP_Refer_Button");
        // The warning's first text is its title and the second its message. No is pressed to
        // refuse the override.
        IReadOnlyList<string> texts = await Alert(ENST.Resources.COMMON_Msg_Warning, ENST.Resources.COMMON_Button_No);
        Assert.Equal(ENST.Resources.FTPSetting_Msg_FtpsTrustOverrideConfirm, texts[1]);
        // The next press must start a fresh browse, so the test waits until the refer button is
        // enabled again.
        await AppSession.Until(() => view.FindByName<Button>("FTP_Refer_Button").IsEnabled);

        await AppSession.Press(view, "FTP_Refer_Button");
        // This time Yes accepts the certificate, and the retry lists the root folder.
        await Alert(ENST.Resources.COMMON_Msg_Warning, ENST.Resources.COMMON_Button_Yes);
        (await Sheet("/")).Press(Decide);
        await AppSession.Until(() => view.FindByName<Entry>("FTPFolderPath_Entry").Text == "/");

        // "Trust" accepts the server's certificate without asking.
        await AppSession.Run(() => view.FindByName<Picker>("FstsPicker").SelectedIndex = 1);
        // Confirms that index 1 of FstsPicker really is the Trust item, so setting that index
        // above selects Trust.
        Assert.Equal(ENST.Resources.COMMON_Picker_Trust, await AppSession.Run(() => view.FindByName<Picker>("FstsPicker").Items[1]));
        await AppSession.Press(view, "FTP_Refer_Button");
        (await Sheet("/")).Press("docs");
        (await Sheet("/docs")).Press(Decide);
        await AppSession.Until(() => view.FindByName<Entry>("FTPFolderPath_Entry").Text == "/docs");
    }

    /// <summary>
    /// FTPS in active mode with the server's certificate file chosen. Browsing reaches the root
    /// sheet directly, because no trust warning is awaited before it.
    /// </summary>
    [Fact]
    public async Task FtpsCertificateFileChosenIsTrustedForBrowsing()
    {
        RequireServer(21);
        using var app = AppSession.Start();
        FTPSettingMainView view = await OpenEditor(Ftps, "127.0.0.1", "21", passive: false);
        string cert = Path.Combine(ServersDir, "cert.pem");

        // The certificate button opens a host open-file dialog. Answering it with a path puts that
        // path into the file-name label.
        await AppSession.Press(view, "FTPS_CertReferButton");
        HostDialog open = await AppSession.Dialog();
        Assert.Equal(HostDialogKind.OpenFile, open.Kind);
        open.Answer(cert);
        await AppSession.Until(() => view.FindByName<Label>("FTPS_CertFileName").Text == cert);

        // The first dialog after pressing must already be the folder sheet; Sheet fails if a
        // warning comes first.
        await AppSession.Press(view, "FTP_Refer_Button");
        (await Sheet("/")).Press("docs");
        (await Sheet("/docs")).Press(Decide);
        await AppSession.Until(() => view.FindByName<Entry>("FTPFolderPath_Entry").Text == "/docs");
    }

    /// <summary>
    /// SFTP: the first browse shows the server's host key fingerprint for confirmation. Sheets
    /// start at the user's home, where Up is refused just as at the FTP root. A folder is created
    /// under docs, and deciding on docs stores it relative to the home.
    /// </summary>
    [Fact]
    public async Task SftpBrowseAsksForTheFingerprintThenBrowsesFromTheUsersRoot()
    {
        RequireServer(22);
        using var app = AppSession.Start();
        FTPSettingMainView view = await OpenEditor(Sftp, "127.0.0.1", "22", passive: false);

        await AppSession.Press(view, "FTP_Refer_Button");
        // Yes accepts the host key. The message text is kept so its fingerprint can be checked.
        IReadOnlyList<string> texts = await Alert(ENST.Resources.COMMON_Msg_Warning, ENST.Resources.COMMON_Button_Yes);
        // Newlines are removed first so a fingerprint that is wrapped in the message still matches
        // as one string.
        Assert.Contains(HostKeyFingerprint(), texts[1].Replace("\n", ""));
        // Sheets show full server paths, and the browse starts at the user's home.
        HostDialog sheet = await Sheet(Home);
        Assert.Equal(new[] { "docs", "upload", NewFolder, Up, Decide }, sheet.Buttons);
        sheet.Press(Up);
        await Alert(ENST.Resources.FTPSetting_Msg_NoUpperFolder);
        (await Sheet(Home)).Press("docs");
        (await Sheet(Home + "/docs")).Press(NewFolder);
        (await Prompt()).Answer("new");
        (await Sheet(Home + "/docs")).Press("new");
        (await Sheet(Home + "/docs/new")).Press(Up);
        (await Sheet(Home + "/docs")).Press(Decide);

        // The stored path is "/docs", not Home + "/docs": the home part is stripped when the
        // folder is decided.
        await AppSession.Until(() => view.FindByName<Entry>("FTPFolderPath_Entry").Text == "/docs");
    }

    /// <summary>
    /// SFTP with the "-empty" user, whose home holds no folders. The sheet shows an empty path,
    /// lists only the three fixed buttons, and Decide stores "/".
    /// </summary>
    [Fact]
    public async Task SftpBrowseOfAHomeWithoutFoldersDecidesOnTheUsersRoot()
    {
        RequireServer(22);
        using var app = AppSession.Start();
        // The user name differs, but the password is the shared Pass that OpenEditor always
        // enters.
        FTPSettingMainView view = await OpenEditor(Sftp, "127.0.0.1", "22", passive: false, user: User + "-empty");

        await AppSession.Press(view, "FTP_Refer_Button");
        await Alert(ENST.Resources.COMMON_Msg_Warning, ENST.Resources.COMMON_Button_Yes);
        // The path in the sheet's text is empty here, not Home.
        HostDialog sheet = await Sheet("");
        // With no folders, only the fixed buttons remain, in their usual order.
        Assert.Equal(new[] { NewFolder, Up, Decide }, sheet.Buttons);
        sheet.Press(Decide);

        await AppSession.Until(() => view.FindByName<Entry>("FTPFolderPath_Entry").Text == "/");
    }

    /// <summary>A port the mode does not use, no server, or an SFTP server not given as an IPv4 address.</summary>
    [Theory]
    [InlineData(Ftp, "127.0.0.1", "2121")]
    [InlineData(Ftp, "127.0.0.1", "20")]
    [InlineData(Sftp, "localhost", "22")]
    [InlineData(Sftp, "127.0.0.1", "2222")]
    public async Task BrowseWithoutAReachableServerShowsNoFolderList(int mode, string server, string port)
    {
        // No RequireServer call here, since every case expects the browse to fail: FTP on 2121 and
        // on 20, SFTP given "localhost" instead of an IPv4 address, and SFTP on 2222. Each ends in
        // the no-folder-list alert, re-enables the refer button and leaves the folder path empty.
        using var app = AppSession.Start();
        FTPSettingMainView view = await OpenEditor(mode, server, port, passive: true);

        await AppSession.Press(view, "FTP_Refer_Button");
        await Alert(ENST.Resources.FTPSetting_Msg_NoGetFolderList);
        await AppSession.Until(() => view.FindByName<Button>("FTP_Refer_Button").IsEnabled);
        // The editor opened on a new entry, so the empty text shows that the failed browse wrote
        // nothing into it.
        Assert.Equal("", await AppSession.Run(() => view.FindByName<Entry>("FTPFolderPath_Entry").Text));
    }

    static void RequireServer(int port)
    {
        using var client = new TcpClient();
        try
        {
            client.Connect("127.0.0.1", port);
        }
        catch (SocketException)
        {
            Assert.Fail("No server answers on 127.0.0.1:" + port + "; start the test servers with `bash .ci/servers.sh start` (.ci/run does it).");
        }
    }

    /// <summary>
    /// Opens the transfer-setting editor on a new entry as the wizard does, and types the server
    /// settings into the FTP setting view's own fields.
    /// </summary>
    static async Task<FTPSettingMainView> OpenEditor(int mode, string server, string port, bool passive, string user = User)
    {
        // Reproduces the wizard's state before pushing the editor: an empty ActsBox selected as
        // new data, the next and parent page types, and the new-setting flag. All of this is done
        // before PushAsync so it is in place when the page is pushed.
        await AppSession.Run(() =>
        {
            DataManager.Instance.ActsBoxDataStore.SelectNewData(new ActsBox());
            PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_ACTS;
            PageManager.Instance.ParentPage = PageManager.PAGE_TYPE.PAGE_WIZARD;
            PageManager.Instance.IsActsSettingNew = true;
            AppSession.Navigation.PushAsync(new ActsEditMainPage());
        });
        // The push completes asynchronously, so the test waits until the editor is the current
        // page before looking up its view.
        await AppSession.Until(() => AppSession.CurrentPage is ActsEditMainPage);
        return await AppSession.Run(() =>
        {
            var view = AppSession.CurrentPage.FindByName<FTPSettingMainView>("FTPSettingMainView");
            // The mode is picked before the other fields are typed. Picking a mode resets the port
            // and clears the SFTP fields, so typing them first would lose them.
            view.FindByName<Picker>("FtpmPicker").SelectedIndex = mode;
            AppSession.Enter(view, "FTPServerName_Entry", server);
            AppSession.Enter(view, "FTPServerPort_Entry", port);
            // SFTP has its own user and password entries. FTP and FTPS share the FTP ones, along
            // with the data-connection and login-method pickers.
            if (mode == Sftp)
            {
                AppSession.Enter(view, "SFTPUserName_Entry", user);
                AppSession.Enter(view, "SFTPUserPass_Entry", Pass);
            }
            else
            {
                // Index 1 of FttmPicker is used for passive and index 0 for active.
                view.FindByName<Picker>("FttmPicker").SelectedIndex = passive ? 1 : 0;
                view.FindByName<Picker>("LoginMethodPicker").SelectedIndex = 1;
                AppSession.Enter(view, "FTPUserName_Entry", User);
                AppSession.Enter(view, "FTPUserPass_Entry", Pass);
            }
            // The view is returned from inside Run, so the caller receives it only after every
            // field has been filled.
            return view;
        });
    }

    /// <summary>Waits for the folder sheet showing path and returns it.</summary>
    static async Task<HostDialog> Sheet(string path)
    {
        // The sheet's first text is the selecting-folder message, then "\n [", the path and "]".
        // Sheet("/upload"), for example, expects that message followed by "\n [/upload]".
        HostDialog sheet = await AppSession.Dialog();
        Assert.Equal(ENST.Resources.FTPSetting_Msg_SelectingFolder + "\n [" + path + "]", sheet.Texts[0]);
        return sheet;
    }

    static async Task<HostDialog> Prompt()
    {
        // Only the dialog kind is checked; the caller answers the prompt.
        HostDialog prompt = await AppSession.Dialog();
        Assert.Equal(HostDialogKind.Prompt, prompt.Kind);
        return prompt;
    }

    /// <summary>Waits for the alert with this title, presses button and returns its texts.</summary>
    static async Task<IReadOnlyList<string>> Alert(string title, string button = null)
    {
        HostDialog alert = await AppSession.Dialog();
        // The texts are kept before the button is pressed, so the caller can still inspect the
        // message afterwards.
        IReadOnlyList<string> texts = alert.Texts;
        Assert.Equal(title, texts[0]);
        // A null button means the single OK of a plain alert.
        alert.Press(button ?? ENST.Resources.COMMON_Button_OK);
        return texts;
    }

    /// <summary>The test server's host key fingerprint as ssh-keygen -l shows it.</summary>
    static string HostKeyFingerprint()
    {
        // A .pub line has the form "type base64-blob comment", so field 1 is the key blob.
        string blob = File.ReadAllText(Path.Combine(ServersDir, "ssh_host_ed25519_key.pub")).Split(' ')[1];
        // OpenSSH's SHA256 fingerprint is the base64 of the SHA-256 of the decoded blob, with the
        // trailing '=' padding dropped.
        return "SHA256:" + Convert.ToBase64String(SHA256.HashData(Convert.FromBase64String(blob))).TrimEnd('=');
    }
}
