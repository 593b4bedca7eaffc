/*
 * Walks the two-step new-setting wizard through AppSession. Seed stores one transfer setting (ActA
 * on server srv1) and one network profile (NetA). OpenWizard seeds the stores and presses New on
 * the top page. PickFirst opens the selection list, taps row 0, selects it and waits to return to
 * the wizard, and ToFinishStep picks twice to reach the finishing step. The tests check step
 * labels, descriptions, name validation, and that leaving or going back removes only entries the
 * wizard added.
 */
using ENST;
using ENST.NetworkSettingWizard;
using ENST.SettingDataSelect;
using ENST.Top;

namespace ENST.Tests;

/// <summary>
/// The App collection makes xUnit run these tests one after another with the other app tests, not
/// in parallel.
/// </summary>
[Collection("App")]
public class WizardTests
{
    /// <summary>Stores one transfer setting and one network profile, as earlier edits would have.</summary>
    private static Task Seed() => AppSession.Run(() =>
    {
        var acts = new ActsBox { Anme = "ActA" };
        // The server name srv1 appears later in the list row text.
        acts.CurrentActsModeContainer.Ftfs.Ftsn = "srv1";
        DataManager.Instance.ActsBoxDataStore.Select(acts);
        DataManager.Instance.NwstBoxDataStore.Select(new NwstBox { Nmme = "NetA" });
    });

    /// <summary>Waits for a page of this type and gives the view it shows.</summary>
    private static async Task<TView> Shown<TPage, TView>() where TView : View
    {
        await AppSession.Until(() => AppSession.CurrentPage is TPage);
        // Expects the page content to be a Layout and returns its first direct child of type
        // TView.
        return await AppSession.Run(() => ((Layout)((ContentPage)AppSession.CurrentPage).Content).Children.OfType<TView>().First());
    }

    private static async Task<NetworkSettingWizardMainView> OpenWizard()
    {
        await Seed();
        var top = (TopMainView)await AppSession.Run(() => ((ContentPage)AppSession.CurrentPage).Content);
        await AppSession.Press(top, "NewButton");
        return await Shown<NetworkSettingWizardMainPage, NetworkSettingWizardMainView>();
    }

    /// <summary>Opens the list from the wizard's step, taps the first row and selects it.</summary>
    private static async Task<NetworkSettingWizardMainView> PickFirst(NetworkSettingWizardMainView wizard)
    {
        await AppSession.Press(wizard, "Btn_Select");
        var list = await Shown<SettingDataSelectMainPage, SettingDataSelectMainView>();
        // NotifyRowTapped raises the tap for row 0, as a user's tap would.
        await AppSession.Run(() => list.FindByName<ListView>("DATA_LIST").NotifyRowTapped(0, null));
        await AppSession.Press(list, "Btn_Select");
        return await Shown<NetworkSettingWizardMainPage, NetworkSettingWizardMainView>();
    }

    private static async Task<NetworkSettingWizardMainView> ToFinishStep()
    {
        var wizard = await PickFirst(await OpenWizard());
        await PickFirst(wizard);
        // The Complete button is visible only once both picks are made.
        Assert.True(await AppSession.Run(() => wizard.FindByName<Button>("Btn_Complete").IsVisible));
        return wizard;
    }

    private static Task<string> Text(Element root, string name) => AppSession.Run(() => root.FindByName<Label>(name).Text);

    [Fact]
    public async Task WizardSavesThePickedTransferSettingAndProfileUnderTheTypedName()
    {
        using var app = AppSession.Start();
        var wizard = await OpenWizard();
        // Opening the wizard starts at step 1 of 2, with no transfer setting chosen.
        Assert.EndsWith("(1 / 2)", await Text(wizard, "STEP_LABEL"));
        Assert.Equal(ENST.Resources.COMMON_Label_NotSet, await Text(wizard, "Label_ActsDescriptionTag"));

        // The first pick chooses the transfer setting and moves on to step 2.
        await PickFirst(wizard);
        Assert.EndsWith("(2 / 2)", await Text(wizard, "STEP_LABEL"));
        Assert.Contains("ActA", await Text(wizard, "Label_ActsDescriptionData"));

        // The second pick chooses the network profile, and a name is typed before completing.
        await PickFirst(wizard);
        Assert.Contains("NetA", await Text(wizard, "Label_NwstDescriptionData"));
        await AppSession.Run(() => wizard.FindByName<Entry>("NSET_Name_Entry").Text = "MYSET");
        await AppSession.Press(wizard, "Btn_Complete");
        await AppSession.Until(() => AppSession.CurrentPage is TopMainPage);

        // Single checks that the wizard saved exactly one setting.
        var saved = await AppSession.Run(() => DataManager.Instance.SettingDataStore.DataList.Single());
        Assert.Equal("MYSET", saved.Name);
        Assert.Equal("ActA", saved.NifData.Data.Nset.ActsBox.Single().Anme);
        Assert.Equal("NetA", saved.NifData.Data.Nset.NwstBox.Single().Nmme);
    }

    [Fact]
    public async Task FinishRefusesANameWithASpace()
    {
        using var app = AppSession.Start();
        var wizard = await ToFinishStep();
        await AppSession.Type(wizard, "NSET_Name_Entry", "MY SET");
        var vm = (ENST.NetworkSettingWizard.SettingDataSelectViewModel)wizard.BindingContext;
        // A name with a space gives COMMON_Msg_Invalid_Input on the view model.
        Assert.Equal(ENST.Resources.COMMON_Msg_Invalid_Input, await AppSession.Run(() => vm.NSETNameErrMsg));

        await AppSession.Press(wizard, "Btn_Complete");
        // Complete is refused, the wizard stays open, and the selected setting keeps its old name.
        Assert.IsType<NetworkSettingWizardMainPage>(await AppSession.Run(() => AppSession.CurrentPage));
        Assert.NotEqual("MY SET", await AppSession.Run(() => DataManager.Instance.SettingDataStore.SelectedData.Name));
    }

    [Fact]
    public async Task ExitAtStep2AfterACancelledNewTransferSettingLeavesTheListsAsTheyWere()
    {
        using var app = AppSession.Start();
        var wizard = await OpenWizard();
        // New opens the transfer editor, and Cancel there returns to the wizard still at step 1.
        await AppSession.Press(wizard, "Btn_NewCreate");
        await AppSession.Until(() => AppSession.CurrentPage is ENST.ActsEdit.ActsEditMainPage);
        await AppSession.Press(AppSession.CurrentPage, "CancelButton");
        await Shown<NetworkSettingWizardMainPage, NetworkSettingWizardMainView>();
        Assert.EndsWith("(1 / 2)", await Text(wizard, "STEP_LABEL"));

        await PickFirst(wizard);
        // Btn_Right at step 2 asks for confirmation before leaving for the top page.
        await AppSession.Press(wizard, "Btn_Right");
        var confirm = await AppSession.Dialog();
        Assert.Contains(ENST.Resources.Wizard_Msg_Alert_BackToStep, confirm.Texts);
        confirm.Press(ENST.Resources.COMMON_Button_OK);
        await AppSession.Until(() => AppSession.CurrentPage is TopMainPage);

        // No setting is saved, and the seeded entries are unchanged.
        Assert.Empty(await AppSession.Run(() => DataManager.Instance.SettingDataStore.DataList.ToList()));
        Assert.Equal(new[] { "ActA" }, await AppSession.Run(() => DataManager.Instance.ActsBoxDataStore.DataList.Select(a => a.Anme).ToList()));
        Assert.Equal(new[] { "NetA" }, await AppSession.Run(() => DataManager.Instance.NwstBoxDataStore.DataList.Select(n => n.Nmme).ToList()));
    }

    [Fact]
    public async Task ListPageShowsTheRowsRefusesNoSelectionAndPicksTheTappedRowById()
    {
        using var app = AppSession.Start();
        // A second transfer setting is added so the list has two rows.
        await AppSession.Run(() => DataManager.Instance.ActsBoxDataStore.Select(new ActsBox { Anme = "ActB" }));
        var wizard = await OpenWizard();
        await AppSession.Press(wizard, "Btn_Select");
        var list = await Shown<SettingDataSelectMainPage, SettingDataSelectMainView>();
        var rows = await AppSession.Run(() => list.FindByName<ListView>("DATA_LIST").ItemsSource.Cast<ENST.SettingDataSelect.SettingDataSelectViewModel.ListDataFormat>().ToList());
        Assert.Equal(new[] { "ActA", "ActB" }, rows.Select(r => r.DataTitle));
        // The row's first content line shows the FTP server label and name.
        Assert.Equal(ENST.Resources.Box_Label_Ftsn + ": srv1", rows[0].Content1);

        // Selecting with no row tapped shows CameraWftDatas_Msg_NotSelect and keeps the list page
        // open.
        await AppSession.Press(list, "Btn_Select");
        var error = await AppSession.Dialog();
        Assert.Contains(ENST.Resources.CameraWftDatas_Msg_NotSelect, error.Texts);
        error.Press(ENST.Resources.COMMON_Button_OK);
        // The main page is disabled while the dialog is up, so the test waits until it is enabled
        // again.
        await AppSession.Until(() => Application.Current.MainPage.IsEnabled);
        Assert.IsType<SettingDataSelectMainPage>(await AppSession.Run(() => AppSession.CurrentPage));

        await AppSession.Run(() => list.FindByName<ListView>("DATA_LIST").NotifyRowTapped(1, null));
        await AppSession.Press(list, "Btn_Select");
        await Shown<NetworkSettingWizardMainPage, NetworkSettingWizardMainView>();
        // The wizard takes the tapped row's entry by its Id.
        Assert.Equal(rows[1].Id, await AppSession.Run(() => DataManager.Instance.ActsBoxDataStore.SelectedData.Id));
        Assert.Contains("ActB", await Text(wizard, "Label_ActsDescriptionData"));
    }

    [Fact]
    public async Task BackAtStep2RemovesTheTransferSettingCreatedInTheEditor()
    {
        using var app = AppSession.Start();
        var wizard = await OpenWizard();
        await AppSession.Press(wizard, "Btn_NewCreate");
        await AppSession.Until(() => AppSession.CurrentPage is ENST.ActsEdit.ActsEditMainPage);
        // The editor's FTP fields are filled so that Save succeeds.
        await AppSession.Run(() =>
        {
            var ftp = AppSession.CurrentPage.FindByName<ContentView>("FTPSettingMainView");
            ftp.FindByName<Entry>("FTPServerName_Entry").Text = "srv9";
            ftp.FindByName<Entry>("FTPFolderPath_Entry").Text = "up";
            ftp.FindByName<Entry>("FTPUserName_Entry").Text = "user";
            ftp.FindByName<Entry>("FTPUserPass_Entry").Text = "pass";
        });
        await AppSession.Press(AppSession.CurrentPage, "SaveButton");
        await Shown<NetworkSettingWizardMainPage, NetworkSettingWizardMainView>();
        Assert.EndsWith("(2 / 2)", await Text(wizard, "STEP_LABEL"));
        Assert.Contains("srv9", await Text(wizard, "Label_ActsDescriptionData"));
        // Saving in the editor adds a second transfer setting and moves the wizard to step 2 with
        // it chosen.
        Assert.Equal(2, await AppSession.Run(() => DataManager.Instance.ActsBoxDataStore.DataList.Count));

        // Btn_Left at step 2, once confirmed, returns to step 1 and removes the entry created in
        // the editor.
        await AppSession.Press(wizard, "Btn_Left");
        (await AppSession.Dialog()).Press(ENST.Resources.COMMON_Button_OK);
        await AppSession.Until(() => wizard.FindByName<Label>("STEP_LABEL").Text.EndsWith("(1 / 2)"));
        Assert.Equal(ENST.Resources.COMMON_Label_NotSet, await Text(wizard, "Label_ActsDescriptionTag"));
        Assert.Equal(new[] { "ActA" }, await AppSession.Run(() => DataManager.Instance.ActsBoxDataStore.DataList.Select(a => a.Anme).ToList()));
    }
}
