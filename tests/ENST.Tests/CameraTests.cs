/*
 * Drives the top screen's camera jobs end to end: each test starts a fresh app session, plugs a
 * simulated camera described by a spec string on its own port, and touches app state only through
 * AppSession helpers that run on the main thread. Plugging again on a port already used, with
 * ";mode=video" added, switches that camera to video mode. Write, read, change and delete all
 * follow OpenSlots, then Act, then Result: a top-screen button opens the slot page, a slot is
 * selected and the action pressed, and each popup is checked and answered with OK before the app
 * returns to the top screen. Every test unplugs in finally, so no camera stays attached for the
 * next test of the App collection.
 */
using com.canon.eos;
using ENST.CameraMacAddress;
using ENST.CameraWftDatas;
using ENST.Top;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Stubs;
using static DotnetEdsNIFParse.NIFParseWrap;

namespace ENST.Tests;

/// <summary>
/// The camera jobs of the top screen, with a simulated USB camera plugged in through the stand-in.
/// Each test plugs a camera on its own port, so its slots start empty.
/// </summary>
[Collection("App")]
public class CameraTests
{
    // Model ids that CameraManager.isSupportCamera accepts: one with built-in Wi-Fi, one still-only
    // model without it.
    private const string Model = "0x80000428";
    private const string StillOnlyModel = "0x40000218";

    /// <summary>
    /// Builds the key=value spec handed to SimulatedCamera.Attach; extra is appended as is, so it
    /// must start with ';', e.g. Spec("J4B", StillOnlyModel, ";mode=video") gives
    /// "model=0x40000218;name=R
    /// Test;port=J4B;wifi=00:11:22:33:44:55;ether=00:11:22:33:44:66;mode=video". The wifi and ether
    /// addresses are the ones MacPageShowsAndCopiesTheAddresses expects on screen.
    /// </summary>
    private static string Spec(string port, string model = Model, string extra = "") =>
        "model=" + model + ";name=R Test;port=" + port + ";wifi=00:11:22:33:44:55;ether=00:11:22:33:44:66" + extra;

    /// <summary>
    /// Attach and Detach run on the main thread, like every other access to app state here.
    /// </summary>
    private static Task Plug(string spec) => AppSession.Run(() => SimulatedCamera.Attach(spec));

    private static Task Unplug() => AppSession.Run(SimulatedCamera.Detach);

    /// <summary>
    /// Valid only while the top page is current; the cast throws if another page is on screen.
    /// </summary>
    private static TopMainView Top() => (TopMainView)((ContentPage)AppSession.CurrentPage).Content;

    /// <summary>
    /// The camera view model is the binding context of the CameraArea element, not of the top view
    /// itself.
    /// </summary>
    private static TopCameraViewModel CameraVm(TopMainView top) => (TopCameraViewModel)top.FindByName<VisualElement>("CameraArea").BindingContext;

    /// <summary>A setting with one FTP site and one Ethernet profile, made the selected one on the top screen.</summary>
    private static Task<SettingData> AddSetting(string name) => AppSession.Run(() =>
    {
        var data = new SettingData { Name = name };
        data.NifData.Data.Nset.SetNwst(new NwstBox { Nmtd = NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_ETHER });
        data.NifData.Data.Nset.SetActs(new ActsBox { Mode = NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_FTP });
        // Select makes this the store's selected setting, and UpdateView refreshes the top screen
        // so the camera buttons follow the new selection.
        DataManager.Instance.SettingDataStore.Select(data);
        Top().UpdateView();
        return data;
    });

    /// <summary>Presses a camera button on the top screen and waits for the slot page.</summary>
    private static async Task<CameraWftDatasMainView> OpenSlots(string button)
    {
        await AppSession.Press(Top(), button);
        // Press returns once the click is sent and navigation finishes on a later turn of the main
        // queue, so the page is waited for rather than read at once.
        await AppSession.Until(() => AppSession.CurrentPage is CameraWftDatasMainPage);
        return await AppSession.Run(() => AppSession.CurrentPage.FindByName<CameraWftDatasMainView>("CameraWftDatasMainView"));
    }

    /// <summary>Picks slot (1-based) in the list and presses the action button.</summary>
    private static async Task Act(CameraWftDatasMainView slots, int slot)
    {
        await AppSession.Run(() =>
        {
            var list = slots.FindByName<ListView>("WftDataListView");
            // slot is 1-based, so slot 2 selects Items[1]; the selected row is the one the action
            // button acts on.
            list.SelectedItem = slots.vm.Items[slot - 1];
        });
        await AppSession.Press(slots, "ActionButton");
    }

    /// <summary>Waits for the popup, checks its text and presses OK.</summary>
    private static async Task Result(string message)
    {
        HostDialog dialog = await AppSession.Dialog();
        // Assert.Contains looks for an element equal to message, not a substring, so the popup
        // must show that resource text unchanged.
        Assert.Contains(message, dialog.Texts);
        dialog.Press(ENST.Resources.COMMON_Button_OK);
        // Waiting for the close keeps a later Dialog() call from returning this same popup, since
        // Dialog picks the newest open one.
        await AppSession.Until(() => !dialog.IsOpen);
    }

    private static async Task WriteSlot(int slot)
    {
        await Act(await OpenSlots("CameraWriteButton"), slot);
        await Result(ENST.Resources.CameraWftDatas_Msg_Success);
        // Waiting for the top page keeps the next OpenSlots from calling Top() while the slot page
        // is still current, where the cast would throw.
        await AppSession.Until(() => AppSession.CurrentPage is TopMainPage);
    }

    [Fact]
    public async Task OnlySupportedCamerasAreListedAndVideoModeIsRefused()
    {
        using var app = AppSession.Start();
        try
        {
            TopMainView top = await AppSession.Run(Top);
            // A model id outside the supported ones: no camera is listed and the MAC button stays
            // disabled.
            await Plug(Spec("J4A", "0x80000001"));
            Assert.Empty(await AppSession.Run(() => CameraVm(top).DetectedCameraList));
            Assert.False(await AppSession.Run(() => top.FindByName<Button>("CameraMacButton").IsEnabled));

            // The mode check connects the camera and lets it go once the message is answered.
            await Plug(Spec("J4B", StillOnlyModel, ";mode=video"));
            await Result(ENST.Resources.COMMON_Msg_Error_NotSupportedVideoMode);
            // The camera counts as let go once EOSCore reports no connected camera.
            await AppSession.Until(() => EOSCore.getInstance().getConnectedCamera() == null);
            Assert.Empty(await AppSession.Run(() => CameraVm(top).DetectedCameraList));

            // A still-only model without built-in Wi-Fi is listed in still mode, but a built-in
            // Wi-Fi setting cannot be written to it.
            await Plug(Spec("J4C", StillOnlyModel));
            SettingData data = await AddSetting("BII");
            await AppSession.Run(() =>
            {
                // Smtd is changed after AddSetting already refreshed the view, so UpdateView runs
                // again for the write button to reflect it.
                data.NifData.Data.Nset.Smtd = NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_BUILT_IN_WIRELESS;
                top.UpdateView();
            });
            // The listed display name is the spec's name "R Test" with " <Not Official Name>"
            // added.
            Assert.Equal(new[] { "R Test <Not Official Name>" }, await AppSession.Run(() => CameraVm(top).DetectedCameraList.Select(c => c.Name_forDisp).ToList()));
            Assert.Equal("R Test <Not Official Name>", await AppSession.Run(() => top.FindByName<Picker>("CameraPicker").SelectedItem is DetectCamera c ? c.Name_forDisp : null));
            Assert.True(await AppSession.Run(() => top.FindByName<Button>("CameraReadButton").IsEnabled));
            Assert.False(await AppSession.Run(() => top.FindByName<Button>("CameraWriteButton").IsEnabled));

            // Switched to video mode, the listed camera leaves the list and the selection.
            await Plug(Spec("J4C", StillOnlyModel, ";mode=video"));
            await Result(ENST.Resources.COMMON_Msg_Error_NotSupportedVideoMode);
            Assert.Empty(await AppSession.Run(() => CameraVm(top).DetectedCameraList));
            Assert.False(await AppSession.Run(() => top.FindByName<Button>("CameraReadButton").IsEnabled));
        }
        finally
        {
            // Unplugging in finally keeps the camera from staying attached when an assertion fails
            // midway.
            await Unplug();
        }
    }

    [Fact]
    public async Task WrittenSlotIsReadBackAsAnEqualSetting()
    {
        using var app = AppSession.Start();
        try
        {
            await Plug(Spec("J5A"));
            SettingData data = await AddSetting("CAM1");
            await WriteSlot(2);
            // After a completed write the app no longer holds a connected camera.
            Assert.Null(await AppSession.Run(() => EOSCore.getInstance().getConnectedCamera()));

            // A used slot is overwritten after a confirmation.
            byte[] written = await AppSession.Run(() => { data.Name = "CAM2"; return data.Binary; });
            await Act(await OpenSlots("CameraWriteButton"), 2);
            await Result(ENST.Resources.COMMON_Msg_Overwrite);
            // Overwriting gives two popups in turn: the confirmation, then the success message.
            await Result(ENST.Resources.CameraWftDatas_Msg_Success);
            await AppSession.Until(() => AppSession.CurrentPage is TopMainPage);

            // The local copy goes; reading slot 2 brings it back as a new setting.
            await AppSession.Run(() => Top().FindByName<Button>("DeleteButton").SendClicked());
            CameraWftDatasMainView slots = await OpenSlots("CameraReadButton");
            // Items[1] is slot 2; its description ends with the FTP mode string, "CAM2" and the
            // Ethernet string joined by ", ".
            Assert.EndsWith(NetworkCommunication.ModeString(NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_FTP) + ", CAM2, "
                + NetworkInterface.NetworkIFString(NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_ETHER), await AppSession.Run(() => slots.vm.Items[1].Description));
            await Act(slots, 2);
            await Result(ENST.Resources.CameraWftDatas_Msg_Success);
            await AppSession.Until(() => AppSession.CurrentPage is TopMainPage);
            var list = await AppSession.Run(() => DataManager.Instance.SettingDataStore.DataList.ToList());
            Assert.Single(list);
            // The read creates a new SettingData rather than bringing back the deleted instance,
            // yet its bytes equal the written snapshot.
            Assert.NotSame(data, list[0]);
            Assert.Equal(written, await AppSession.Run(() => list[0].Binary));

            // Reading it again while it is the second row keeps that row selected.
            await AddSetting("OTHER");
            // AddSetting made OTHER the selected one, so the read-back setting is reselected
            // through the list view to be the selected row before slot 2 is read again.
            await AppSession.Run(() => Top().FindByName<ListView>("SettingListView").SelectedItem = list[0]);
            await Act(await OpenSlots("CameraReadButton"), 2);
            await Result(ENST.Resources.CameraWftDatas_Msg_Success);
            await AppSession.Until(() => AppSession.CurrentPage is TopMainPage);
            // Still two settings: reading an equal setting again adds none, and the selection
            // stays on the same instance.
            Assert.Equal(2, await AppSession.Run(() => DataManager.Instance.SettingDataStore.DataList.Count));
            Assert.Same(list[0], await AppSession.Run(() => DataManager.Instance.SettingDataStore.SelectedData));
        }
        finally
        {
            await Unplug();
        }
    }

    [Fact]
    public async Task ChangeMakesASlotCurrentAndTheCurrentSlotCannotBeDeleted()
    {
        using var app = AppSession.Start();
        try
        {
            await Plug(Spec("J5B"));
            await AddSetting("CAM1");
            await WriteSlot(1);
            // Slots 1 and 3 are written; slot 2 stays empty.
            await WriteSlot(3);

            await Act(await OpenSlots("CameraChangeButton"), 3);
            await Result(ENST.Resources.CameraWftDatas_Msg_Success);
            await AppSession.Until(() => AppSession.CurrentPage is TopMainPage);

            CameraWftDatasMainView slots = await OpenSlots("CameraDeleteButton");
            // IsSelect marks the camera's current slot: only the third of the three, set by the
            // change above.
            Assert.Equal(new[] { false, false, true }, await AppSession.Run(() => slots.vm.Items.Select(i => i.IsSelect).ToArray()));
            await Act(slots, 3);
            await Result(ENST.Resources.COMMON_Msg_Error_Delete_UnderUsing);
            // A refused delete leaves the slot page open, so the same slots view is used again for
            // slot 1.
            Assert.IsType<CameraWftDatasMainPage>(await AppSession.Run(() => AppSession.CurrentPage));
            await Act(slots, 1);
            await Result(ENST.Resources.CameraWftDatas_Msg_Success);
            await AppSession.Until(() => AppSession.CurrentPage is TopMainPage);
            slots = await OpenSlots("CameraReadButton");
            // After deleting slot 1, IsValid holds only for slot 3, the one still in use.
            Assert.Equal(new[] { false, false, true }, await AppSession.Run(() => slots.vm.Items.Select(i => i.IsValid).ToArray()));
        }
        finally
        {
            await Unplug();
        }
    }

    [Fact]
    public async Task MacPageShowsAndCopiesTheAddresses()
    {
        using var app = AppSession.Start();
        try
        {
            await Plug(Spec("J6A"));
            await AppSession.Press(await AppSession.Run(Top), "CameraMacButton");
            await AppSession.Until(() => AppSession.CurrentPage is CameraMacAddressPage);
            var mac = await AppSession.Run(() => AppSession.CurrentPage.FindByName<CameraMacAddressView>("CameraMacAddressView"));
            Assert.Equal("00:11:22:33:44:55", await AppSession.Run(() => mac.FindByName<Label>("WifiMacAddressValue").Text));
            Assert.Equal("00:11:22:33:44:66", await AppSession.Run(() => mac.FindByName<Label>("EthernetMacAddressValue").Text));
            // The WFT address label stays hidden while the Ethernet one is shown.
            Assert.False(await AppSession.Run(() => mac.FindByName<Label>("WftMacAddressValue").IsVisible));
            Assert.True(await AppSession.Run(() => mac.FindByName<Label>("EthernetMacAddressValue").IsVisible));

            await AppSession.Press(mac, "CopyEthernetButton");
            // Clipboard.Default is the in-process host clipboard, so it can be read off the main
            // thread right after the copy.
            Assert.Equal("00:11:22:33:44:66", await Clipboard.Default.GetTextAsync());
            await AppSession.Press(mac, "CloseButton");
            await AppSession.Until(() => AppSession.CurrentPage is TopMainPage);
            // Closing the MAC page leaves no camera connected.
            Assert.Null(await AppSession.Run(() => EOSCore.getInstance().getConnectedCamera()));
        }
        finally
        {
            await Unplug();
        }
    }

    [Fact]
    public async Task UnpluggingTheCameraClosesItsPage()
    {
        using var app = AppSession.Start();
        try
        {
            await Plug(Spec("J5C"));
            await OpenSlots("CameraReadButton");
            // Unplugging while the slot page is open must bring the app back to the top screen by
            // itself, with the camera gone from the list.
            await Unplug();
            await AppSession.Until(() => AppSession.CurrentPage is TopMainPage);
            Assert.Empty(await AppSession.Run(() => CameraVm(Top()).DetectedCameraList));
            Assert.False(await AppSession.Run(() => Top().FindByName<Button>("CameraReadButton").IsEnabled));
        }
        finally
        {
            await Unplug();
        }
    }
}
