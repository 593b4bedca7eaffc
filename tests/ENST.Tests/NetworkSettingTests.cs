/*
 * Holds the NetworkPage helpers and the tests of the network-setting page: renaming, editing the
 * profile, picking primary and secondary sites, new and edited transfer settings, delete
 * confirmation, and locking a non-FTP site. NetworkPage.Setting builds a SettingData holding
 * copies of the given sites. Open adds its own site arguments to the transfer-setting store,
 * selects the data on the top screen, presses Edit and returns the page's view. Editor and Pick
 * then act on that view. Because Setting copies sites while Open stores them as they are, a test
 * can decide whether the setting's sites also appear in the store list.
 */
using ENST.ActsEdit;
using ENST.FTPSetting;
using ENST.NetworkSetting;
using ENST.Top;
using static DotnetEdsNIFParse.NIFParseWrap;

namespace ENST.Tests;

/// <summary>
/// Opens the network-setting page from the top screen's edit button (shared with FtpSettingTests).
/// </summary>
internal static class NetworkPage
{
    /// <summary>
    /// A site with only a name and an FTP server; every other field keeps its default.
    /// </summary>
    public static ActsBox Site(string name, string server)
    {
        var site = new ActsBox { Anme = name };
        site.CurrentActsModeContainer.Ftfs.Ftsn = server;
        return site;
    }

    /// <summary>A setting named "NET1" holding a network profile and the given sites (primary first).</summary>
    public static SettingData Setting(params ActsBox[] sites)
    {
        // Each setting built here has the same name, "NET1", and one profile "W".
        var data = new SettingData { Name = "NET1" };
        NsetBox nset = data.NifData.Data.Nset;
        nset.SetNwst(new NwstBox { Nmme = "W" });
        foreach (ActsBox site in sites)
        {
            // The copy keeps later changes to the passed site from reaching the setting.
            nset.ActsBox.Add(new ActsBox(site));
        }
        // Acnm is set from the sites just added; it is 2 after saving a primary and a secondary.
        nset.Acnm = (uint)nset.GetAcnmNum();
        return data;
    }

    /// <summary>Puts the sites in the transfer-setting list, selects the setting on the top screen and presses its edit button.</summary>
    public static async Task<NetworkSettingMainView> Open(SettingData data, params ActsBox[] sites)
    {
        // Everything runs on the app side. UpdateView makes the top screen show the newly selected
        // setting before Edit is pressed.
        TopMainView top = await AppSession.Run(() =>
        {
            foreach (ActsBox site in sites)
            {
                DataManager.Instance.ActsBoxDataStore.DataList.Add(site);
            }
            DataManager.Instance.SettingDataStore.Select(data);
            // The current page must be the top screen's ContentPage at this point.
            var view = (TopMainView)((ContentPage)AppSession.CurrentPage).Content;
            view.UpdateView();
            return view;
        });
        await AppSession.Press(top, "EditButton");
        var page = await AppSession.Shown<NetworkSettingMainPage>();
        // The network view is the first child of the page's StackLayout.
        return await AppSession.Run(() => (NetworkSettingMainView)((StackLayout)page.Content).Children[0]);
    }

    /// <summary>Presses a button of the transfer settings that opens the editor.</summary>
    public static async Task<ActsEditMainPage> Editor(NetworkSettingMainView page, string button)
    {
        // The editor buttons live in the transfer-settings view inside the page, not on the page
        // itself.
        await AppSession.Press(Acts(page), button);
        return await AppSession.Shown<ActsEditMainPage>();
    }

    public static FTPSettingMainView Ftp(Page editor) => editor.FindByName<FTPSettingMainView>("FTPSettingMainView");

    public static NetworkSettingActsSettingView Acts(Element page) => page.FindByName<NetworkSettingActsSettingView>("NetworkSettingActsSettingView");

    /// <summary>
    /// Sets the item rather than the index. First throws when no item matches, which fails the
    /// test.
    /// </summary>
    public static Task Pick(Element root, string pickerName, Func<object, bool> item) => AppSession.Run(() =>
    {
        var picker = root.FindByName<Picker>(pickerName);
        picker.SelectedItem = picker.ItemsSource.Cast<object>().First(item);
    });

    /// <summary>
    /// Gives null for a null item, such as a picker with nothing selected.
    /// </summary>
    public static string Anme(object site) => ((ActsBox)site)?.Anme;
}

[Collection("App")]
public class NetworkSettingTests
{
    /// <summary>
    /// Names of the sites stored in the setting itself, primary first.
    /// </summary>
    private static List<string> SavedSites(SettingData data) => data.NifData.Data.Nset.ActsBox.Select(s => s.Anme).ToList();

    [Fact]
    public async Task RenameRefusesABadNameAndSavesAGoodOne()
    {
        using var app = AppSession.Start();
        var data = NetworkPage.Setting();
        var page = await NetworkPage.Open(data);

        // A name with a space shows Invalid. Save is then refused, and the network page stays
        // current.
        await AppSession.Type(page, "NSETName_Entry", "bad name");
        Assert.Equal(ENST.Resources.COMMON_Msg_Invalid_Input, await AppSession.Run(() => page.FindByName<Label>("NSETNameErrMsg_Label").Text));
        await AppSession.Press(page, "SaveButton");
        Assert.IsType<NetworkSettingMainPage>(await AppSession.Run(() => AppSession.CurrentPage));

        // A valid name clears the message. Save returns to the top screen with the renamed setting
        // selected.
        await AppSession.Type(page, "NSETName_Entry", "NET2");
        Assert.Equal("", await AppSession.Run(() => page.FindByName<Label>("NSETNameErrMsg_Label").Text));
        await AppSession.Press(page, "SaveButton");
        await AppSession.Shown<TopMainPage>();
        Assert.Equal("NET2", DataManager.Instance.SettingDataStore.SelectedData.Name);
        // The profile the setting held is saved back with it.
        Assert.Equal("W", DataManager.Instance.SettingDataStore.SelectedData.NifData.Data.Nset.NwstBox.Single().Nmme);
    }

    [Fact]
    public async Task AProfileIsEditedFromTheNetworkSettingPage()
    {
        using var app = AppSession.Start();
        var data = NetworkPage.Setting();
        var page = await NetworkPage.Open(data);
        // The profile part of the page, which holds the edit button and the profile picker.
        var profiles = await AppSession.Run(() => page.FindByName<NetworkSettingNwstSettingView>("NetworkSettingNwstSettingView"));

        // Cancelling the profile page leaves the profile list (which lacks the setting's own profile) empty.
        await AppSession.Press(profiles, "EditNwst_Button");
        var editor = await AppSession.Shown<NwstSetting.NwstSettingMainPage>();
        // The profile editor's view is the first child of its page layout, and it holds the Cancel
        // and Save buttons.
        await AppSession.Press(await AppSession.Run(() => (Element)((Layout)editor.Content).Children[0]), "CancelButton");
        await AppSession.Shown<NetworkSettingMainPage>();
        Assert.Empty(await AppSession.Run(() => DataManager.Instance.NwstBoxDataStore.DataList.ToList()));

        await AppSession.Press(profiles, "EditNwst_Button");
        editor = await AppSession.Shown<NwstSetting.NwstSettingMainPage>();
        var view = await AppSession.Run(() => (Element)((Layout)editor.Content).Children[0]);
        // Renamed to W2 and saved, the profile comes back selected in the picker. Only the page's
        // own Save writes it into the setting.
        await AppSession.Type(view, "NwstName_Entry", "W2");
        await AppSession.Press(view, "SaveButton");
        await AppSession.Shown<NetworkSettingMainPage>();
        Assert.Equal("W2", await AppSession.Run(() => ((NwstBox)profiles.FindByName<Picker>("NwstPicker").SelectedItem).Nmme));

        await AppSession.Press(page, "SaveButton");
        await AppSession.Shown<TopMainPage>();
        Assert.Equal("W2", data.NifData.Data.Nset.NwstBox.Single().Nmme);
    }

    [Fact]
    public async Task CancelLeavesTheSettingAsItWas()
    {
        using var app = AppSession.Start();
        ActsBox a = NetworkPage.Site("A", "a.example"), b = NetworkPage.Site("B", "b.example");
        var data = NetworkPage.Setting(a);
        // The setting holds A, while the store list holds only B.
        var page = await NetworkPage.Open(data, b);

        // Cancelling the editor of the setting's own site, which the list lacks, leaves the list as it was.
        await AppSession.Press(await NetworkPage.Editor(page, "EditPrimary_Button"), "CancelButton");
        await AppSession.Shown<NetworkSettingMainPage>();
        Assert.Equal(new[] { "B" }, await AppSession.Run(() => DataManager.Instance.ActsBoxDataStore.DataList.Select(s => s.Anme).ToList()));

        // Renaming and picking B as primary, then cancelling the page, leaves the setting's name
        // and its stored site list as they were.
        await AppSession.Type(page, "NSETName_Entry", "OTHER");
        await NetworkPage.Pick(NetworkPage.Acts(page), "PrimaryPicker", s => NetworkPage.Anme(s) == "B");
        await AppSession.Press(page, "CancelButton");
        await AppSession.Shown<TopMainPage>();
        Assert.Equal("NET1", data.Name);
        Assert.Equal(new[] { "A" }, SavedSites(data));
    }

    /// <summary>
    /// The primary starts at the setting's A. The secondary form opens on demand, lists every site
    /// but the primary, and can be closed. Picking B as primary keeps C as secondary, and saving
    /// stores B then C.
    /// </summary>
    [Fact]
    public async Task PrimaryAndSecondaryArePickedAndTheSecondaryOpensAndCloses()
    {
        using var app = AppSession.Start();
        ActsBox a = NetworkPage.Site("A", "a.example"), b = NetworkPage.Site("B", "b.example"), c = NetworkPage.Site("C", "c.example");
        var data = NetworkPage.Setting(a);
        var acts = NetworkPage.Acts(await NetworkPage.Open(data, a, b, c));
        // The secondary form's visibility, read on the app side by each check.
        bool FormShown() => acts.FindByName<View>("SecondoryActs_Form").IsVisible;

        Assert.Equal("A", await AppSession.Run(() => NetworkPage.Anme(acts.FindByName<Picker>("PrimaryPicker").SelectedItem)));
        await AppSession.Press(acts, "SecondaryValidateButton");
        Assert.True(await AppSession.Run(FormShown));
        // The secondary list holds every site but the primary.
        Assert.Equal(new[] { "B", "C" }, await AppSession.Run(() => acts.FindByName<Picker>("SecondaryPicker").ItemsSource.Cast<object>().Select(NetworkPage.Anme).ToList()));
        await NetworkPage.Pick(acts, "SecondaryPicker", s => NetworkPage.Anme(s) == "C");
        await AppSession.Press(acts, "SecondaryClose_Button");
        Assert.False(await AppSession.Run(FormShown));
        Assert.True(await AppSession.Run(() => acts.FindByName<Button>("SecondaryValidateButton").IsVisible));

        // Reopened, the form shows C again because it is picked once more. Changing the primary to
        // B must not drop it.
        await AppSession.Press(acts, "SecondaryValidateButton");
        await NetworkPage.Pick(acts, "SecondaryPicker", s => NetworkPage.Anme(s) == "C");
        await NetworkPage.Pick(acts, "PrimaryPicker", s => NetworkPage.Anme(s) == "B");
        Assert.Equal("C", await AppSession.Run(() => NetworkPage.Anme(acts.FindByName<Picker>("SecondaryPicker").SelectedItem)));
        // The Save button is looked up from the transfer-settings view's parent.
        await AppSession.Press((Element)acts.Parent, "SaveButton");
        await AppSession.Shown<TopMainPage>();
        Assert.Equal(new[] { "B", "C" }, SavedSites(data));
        // Acnm counts the primary and the secondary.
        Assert.Equal(2u, data.NifData.Data.Nset.Acnm);

        // A setting with a secondary opens with the secondary shown.
        acts = NetworkPage.Acts(await NetworkPage.Open(data));
        Assert.True(await AppSession.Run(FormShown));
        Assert.Equal("C", await AppSession.Run(() => NetworkPage.Anme(acts.FindByName<Picker>("SecondaryPicker").SelectedItem)));
    }

    /// <summary>
    /// A new site saved from the editor joins the primary picker's items. An edited primary comes
    /// back with its new server. The page's Save then writes that server into the setting.
    /// </summary>
    [Fact]
    public async Task NewAndEditedTransferSettingsComeBackIntoTheLists()
    {
        using var app = AppSession.Start();
        ActsBox a = NetworkPage.Site("A", "a.example");
        var data = NetworkPage.Setting(a);
        var page = await NetworkPage.Open(data, a);
        var acts = NetworkPage.Acts(page);

        var editor = await NetworkPage.Editor(page, "NewActs_Button");
        await AppSession.Type(NetworkPage.Ftp(editor), "FTPServerName_Entry", "new.example");
        await AppSession.Type(NetworkPage.Ftp(editor), "FTPFolderPath_Entry", "/up");
        await AppSession.Type(NetworkPage.Ftp(editor), "FTPUserName_Entry", "user");
        await AppSession.Type(NetworkPage.Ftp(editor), "FTPUserPass_Entry", "pass");
        await AppSession.Press(editor, "SaveButton");
        await AppSession.Shown<NetworkSettingMainPage>();
        // A and the new site: two items in the picker.
        Assert.Equal(2, await AppSession.Run(() => acts.FindByName<Picker>("PrimaryPicker").ItemsSource.Count));

        editor = await NetworkPage.Editor(page, "EditPrimary_Button");
        Assert.Equal("a.example", await AppSession.Run(() => NetworkPage.Ftp(editor).FindByName<Entry>("FTPServerName_Entry").Text));
        await AppSession.Type(NetworkPage.Ftp(editor), "FTPServerName_Entry", "a2.example");
        await AppSession.Type(NetworkPage.Ftp(editor), "FTPFolderPath_Entry", "/a");
        await AppSession.Type(NetworkPage.Ftp(editor), "FTPUserName_Entry", "user");
        await AppSession.Type(NetworkPage.Ftp(editor), "FTPUserPass_Entry", "pass");
        await AppSession.Press(editor, "SaveButton");
        await AppSession.Shown<NetworkSettingMainPage>();
        Assert.Equal("a2.example", await AppSession.Run(() => ((ActsBox)acts.FindByName<Picker>("PrimaryPicker").SelectedItem).CurrentActsModeContainer.Ftfs.Ftsn));

        await AppSession.Press(page, "SaveButton");
        await AppSession.Shown<TopMainPage>();
        Assert.Equal("a2.example", data.NifData.Data.Nset.ActsBox[0].CurrentActsModeContainer.Ftfs.Ftsn);
    }

    [Fact]
    public async Task DeleteAsksFirst()
    {
        using var app = AppSession.Start();
        ActsBox a = NetworkPage.Site("A", "a.example"), b = NetworkPage.Site("B", "b.example"), c = NetworkPage.Site("C", "c.example");
        // The setting holds A and B, and the store holds A, B and C.
        var acts = NetworkPage.Acts(await NetworkPage.Open(NetworkPage.Setting(a, b), a, b, c));
        List<string> Stored() => DataManager.Instance.ActsBoxDataStore.DataList.Select(s => s.Anme).ToList();

        // Cancel in the confirmation keeps the site. Only Delete removes it, and the store change
        // is waited for because it follows the dialog.
        await AppSession.Press(acts, "DeleteSecondary_Button");
        (await AppSession.Dialog()).Press(ENST.Resources.COMMON_Button_Cancel);
        await AppSession.Press(acts, "DeleteSecondary_Button");
        (await AppSession.Dialog()).Press(ENST.Resources.COMMON_Button_Delete);
        await AppSession.Until(() => !Stored().Contains("B"));
        // With the secondary deleted, its edit button is disabled.
        Assert.False(await AppSession.Run(() => acts.FindByName<Button>("EditSecondary_Button").IsEnabled));

        // Deleting primary A leaves C as the only stored site, and the primary picker moves to it.
        await AppSession.Press(acts, "DeletePrimary_Button");
        (await AppSession.Dialog()).Press(ENST.Resources.COMMON_Button_Delete);
        await AppSession.Until(() => Stored().Count == 1);
        Assert.Equal(new[] { "C" }, Stored());
        Assert.Equal("C", await AppSession.Run(() => NetworkPage.Anme(acts.FindByName<Picker>("PrimaryPicker").SelectedItem)));
    }

    /// <summary>
    /// A site whose mode is PC rather than FTP cannot be edited or deleted from the page.
    /// </summary>
    [Fact]
    public async Task ChangeAndDeleteAreOffForASettingWithANonFtpSite()
    {
        using var app = AppSession.Start();
        var pc = new ActsBox { Anme = "PC", Mode = NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_PTP_PC };
        // Read back as a camera's setting is, which marks the non-FTP site.
        var data = new SettingData(NetworkPage.Setting(pc).Binary);
        var acts = NetworkPage.Acts(await NetworkPage.Open(data, NetworkPage.Site("A", "a.example")));

        // PC is picked by name from the primary list, after which both buttons must be disabled.
        await NetworkPage.Pick(acts, "PrimaryPicker", s => NetworkPage.Anme(s) == "PC");
        Assert.False(await AppSession.Run(() => acts.FindByName<Button>("EditPrimary_Button").IsEnabled));
        Assert.False(await AppSession.Run(() => acts.FindByName<Button>("DeletePrimary_Button").IsEnabled));
    }
}
