/*
 * UI tests of the top page, run through AppSession. They read labels and list state from
 * TopMainView, press named buttons, and answer the host dialogs the app opens, in the order they
 * appear. Setting files for opening are written with SettingData.SaveToFile into new temp folders.
 * The checks cover the item-count label, the store contents, the messages from opening and saving,
 * and whether a saved file reads back as the same data.
 */
using ENST;
using ENST.NetworkSettingWizard;
using ENST.Top;
using Stubs;

namespace ENST.Tests;

/// <summary>
/// The top screen: the settings list (J1), opening a setting file (J2) and saving one (J3).
/// </summary>
[Collection("App")]
public class TopScreenTests
{
    /// <summary>
    /// The casts expect the current page to be a TopMainPage, so call this only while the top
    /// screen is showing.
    /// </summary>
    private static Task<TopMainView> View() => AppSession.Run(() => (TopMainView)((TopMainPage)AppSession.CurrentPage).Content);

    /// <summary>A setting file as the program writes it, with the given name.</summary>
    private static string SettingFile(string inName)
    {
        var data = AppSession.Setting(inName);
        string path = Path.Combine(Directory.CreateTempSubdirectory("enst-file-").FullName, inName + ".nif");
        // SaveToFile returns 0 on success, and the helper needs a real file.
        Assert.Equal(0, data.SaveToFile(path));
        return path;
    }

    private static async Task<string> OpenFileMessage(TopMainView inView, string inPath)
    {
        // Press read, answer the file dialog with the path, then take the second text of the
        // result popup as the message and close it with OK.
        await AppSession.Press(inView.FindByName<TopFileView>("TopFileViewInstance"), "ReadFromFileButton");
        (await AppSession.Dialog()).Answer(inPath);
        HostDialog result = await AppSession.Dialog();
        string message = result.Texts[1];
        result.Press(ENST.Resources.COMMON_Button_OK);
        return message;
    }

    [Fact]
    public async Task TheListShowsSelectsDeletesAndStartsANewSetting()
    {
        string dir;
        using (var first = AppSession.Start())
        {
            dir = first.DataDir;
            await AppSession.Run(() =>
            {
                DataManager.Instance.SettingDataStore.Select(AppSession.Setting("ONE"));
                DataManager.Instance.SettingDataStore.Select(AppSession.Setting("TWO"));
            });
        }
        // The second session restores the two settings saved by the first.
        using var app = AppSession.Start(dir);
        TopMainView view = await View();
        // The count label shows the number of settings in parentheses.
        Assert.Equal("(2)", await AppSession.Run(() => view.FindByName<Label>("ItemsCountLabel").Text));
        Assert.StartsWith("Ver.", await AppSession.Run(() => view.FindByName<Label>("VersionLabel").Text));
        // The list shows the store's selection as selected.
        Assert.Same(await AppSession.Run(() => DataManager.Instance.SettingDataStore.SelectedData), await AppSession.Run(() => ((ListView)view.FindByName("SettingListView")).SelectedItem));

        SettingData one = await AppSession.Run(() => DataManager.Instance.SettingDataStore.DataList.Single(d => d.Name == "ONE"));
        // Setting the list's selection updates the description label to that setting's
        // DescriptionData.
        await AppSession.Run(() => ((ListView)view.FindByName("SettingListView")).SelectedItem = one);
        Assert.Equal(one.DescriptionData, await AppSession.Run(() => view.FindByName<Label>("DescriptionDataLabel").Text));
        Assert.Contains("ONE", one.DescriptionData);
        // Delete removes the selected "ONE", which leaves only "TWO".
        await AppSession.Press(view, "DeleteButton");
        Assert.Equal("(1)", await AppSession.Run(() => view.FindByName<Label>("ItemsCountLabel").Text));
        Assert.Equal("TWO", Assert.Single(await AppSession.Run(() => DataManager.Instance.SettingDataStore.DataList.ToList())).Name);

        // New opens the wizard on a new setting; leaving it at step 1 drops that setting again.
        await AppSession.Press(view, "NewButton");
        await AppSession.Until(() => AppSession.CurrentPage is NetworkSettingWizardMainPage);
        // The setting New creates gets a name starting with "SET_".
        Assert.StartsWith("SET_", await AppSession.Run(() => DataManager.Instance.SettingDataStore.SelectedData.Name));
        // Btn_Right at step 1 leaves the wizard, and the new setting is dropped, so the count
        // returns to (1).
        await AppSession.Press(await AppSession.Run(() => ((ContentPage)AppSession.CurrentPage).Content), "Btn_Right");
        await AppSession.Until(() => AppSession.CurrentPage is TopMainPage);
        Assert.Equal("(1)", await AppSession.Run(() => view.FindByName<Label>("ItemsCountLabel").Text));
    }

    [Fact]
    public async Task OpeningFilesListsThemOnceAndRefusesOthers()
    {
        using var app = AppSession.Start();
        TopMainView view = await View();
        string first = SettingFile("FIRST"), second = SettingFile("SECOND");
        string notSetting = Path.Combine(Path.GetTempPath(), "enst-not-a-setting.txt");
        File.WriteAllText(notSetting, "not a setting file, just text that is long enough");

        Assert.Equal(ENST.Resources.COMMON_Msg_Success, await OpenFileMessage(view, first));
        Assert.Equal(ENST.Resources.COMMON_Msg_Success, await OpenFileMessage(view, second));
        // Opening a file already in the list is refused with TopFile_Msg_AlreadyRegisterd.
        Assert.Equal(ENST.Resources.TopFile_Msg_AlreadyRegisterd, await OpenFileMessage(view, first));
        // A text file is refused with TopFile_Msg_ReadFileErr and adds nothing.
        Assert.Equal(ENST.Resources.TopFile_Msg_ReadFileErr, await OpenFileMessage(view, notSetting));

        await AppSession.Press(view.FindByName<TopFileView>("TopFileViewInstance"), "ReadFromFileButton");
        (await AppSession.Dialog()).Cancel();
        // The delay gives the app time to open a popup if cancelling the dialog were to produce
        // one.
        await Task.Delay(200);
        Assert.DoesNotContain(HostDialogs.Open, d => d.Kind == HostDialogKind.Popup);

        var names = await AppSession.Run(() => DataManager.Instance.SettingDataStore.DataList.Select(d => d.Name).ToList());
        // The list order puts the later file first: SECOND, then FIRST; the refused and repeated
        // opens add nothing.
        Assert.Equal(new[] { "SECOND", "FIRST" }, names);
        Assert.Equal("(2)", await AppSession.Run(() => view.FindByName<Label>("ItemsCountLabel").Text));
    }

    [Fact]
    public async Task SavingWritesAFileThatOpensAsTheSameSetting()
    {
        using var app = AppSession.Start();
        TopMainView view = await View();
        TopFileView fileView = await AppSession.Run(() => view.FindByName<TopFileView>("TopFileViewInstance"));

        // Nothing selected: the button is off, and its handler gives the write error.
        Assert.False(await AppSession.Run(() => fileView.FindByName<Button>("WriteToFileButton").IsEnabled));
        // The disabled button cannot be pressed, so reflection calls the private handler directly
        // with a null sender.
        await AppSession.Run(() => typeof(TopFileView).GetMethod("OnWriteToFile", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(fileView, new object[] { null, EventArgs.Empty }));
        HostDialog refused = await AppSession.Dialog();
        Assert.Equal(ENST.Resources.TopFile_Msg_FileWriteError, refused.Texts[1]);
        refused.Press(ENST.Resources.COMMON_Button_OK);

        // Opening a file selects that setting, which enables the write button.
        Assert.Equal(ENST.Resources.COMMON_Msg_Success, await OpenFileMessage(view, SettingFile("SAVED")));
        Assert.True(await AppSession.Run(() => fileView.FindByName<Button>("WriteToFileButton").IsEnabled));
        string target = Path.Combine(Directory.CreateTempSubdirectory("enst-save-").FullName, "copy.nif");

        // The name-length notice comes first, then the save dialog, then the result.
        await AppSession.Press(fileView, "WriteToFileButton");
        HostDialog notice = await AppSession.Dialog();
        Assert.Equal(ENST.Resources.FileManager_Seve_NameLength_Alert, notice.Texts[1]);
        notice.Press(ENST.Resources.COMMON_Button_OK);
        (await AppSession.Dialog()).Answer(target);
        HostDialog done = await AppSession.Dialog();
        Assert.Equal(ENST.Resources.COMMON_Msg_Success, done.Texts[1]);
        done.Press(ENST.Resources.COMMON_Button_OK);

        // A second save shows no notice, and a folder that cannot be written is refused.
        await AppSession.Press(fileView, "WriteToFileButton");
        HostDialog save = await AppSession.Dialog();
        Assert.Equal(HostDialogKind.SaveFile, save.Kind);
        // Files cannot be created under /proc on Linux, so the save is refused with the permission
        // message.
        save.Answer("/proc/enst-cannot-write.nif");
        HostDialog permission = await AppSession.Dialog();
        Assert.Equal(ENST.Resources.TopFile_Msg_FileWriteError_Permission, permission.Texts[1]);
        permission.Press(ENST.Resources.COMMON_Button_OK);

        // A write that fails once the file is open (a full disk) is refused as well.
        await AppSession.Press(fileView, "WriteToFileButton");
        (await AppSession.Dialog()).Answer("/dev/full");
        HostDialog full = await AppSession.Dialog();
        Assert.Equal(ENST.Resources.TopFile_Msg_FileWriteError_Permission, full.Texts[1]);
        full.Press(ENST.Resources.COMMON_Button_OK);

        byte[] bytes = File.ReadAllBytes(target);
        // The bytes after the first 24 of the saved file are passed to SettingData, which must
        // rebuild the setting.
        var copy = new SettingData(bytes[24..], target);
        // IsMatchBox compares the data read back with the selected setting's data.
        Assert.True(DataBox.IsMatchBox(copy.NifData.Data, await AppSession.Run(() => DataManager.Instance.SettingDataStore.SelectedData.NifData.Data)));
        // The saved copy counts as already registered when opened.
        Assert.Equal(ENST.Resources.TopFile_Msg_AlreadyRegisterd, await OpenFileMessage(view, target));
    }
}
