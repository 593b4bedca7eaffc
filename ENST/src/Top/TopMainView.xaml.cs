/*
 * Runs the top screen: the settings list, its file buttons and the camera area, each area with its
 * own view model. Every page opened from here goes through PushPage, which records in PageManager
 * the page that comes next and that this screen is the parent. When such a page disappears with
 * NextPage set back to PAGE_TOP, the list is reloaded and the buttons are set again from the
 * selection and the camera state.
 */
using ENST.CameraMacAddress;
using ENST.CameraWftDatas;
using ENST.NetworkSetting;
using ENST.NetworkSettingWizard;

namespace ENST.Top;

/// <summary>
/// The top screen: the settings list with new, edit and delete, the file operations, and the
/// connected camera with its setting slots and MAC addresses.
/// </summary>
public partial class TopMainView : ContentView
{
    private readonly TopMainViewModel vm = new TopMainViewModel();
    private readonly TopCameraViewModel cameraVm = new TopCameraViewModel();

    public TopMainView()
    {
        InitializeComponent();
        BindingContext = vm;
        CameraArea.BindingContext = cameraVm;
        // The camera view model is given UpdateCameraButtons to call, so it can refresh the camera
        // buttons itself without a list reload.
        cameraVm.UpdateCameraBtnStateEvent = UpdateCameraButtons;
        // A new selection in the list turns the edit, delete, file-write and camera-write buttons
        // on or off.
        vm.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(TopMainViewModel.SelectedItem))
            {
                UpdateButtons();
            }
        };
        UpdateView();
    }

    /// <summary>
    /// Reloads the list and sets which buttons can be used.
    /// </summary>
    public void UpdateView()
    {
        vm.ReloadItemList();
        UpdateButtons();
    }

    private void UpdateButtons()
    {
        bool isSelected = vm.SelectedItem != null;
        EditButton.IsEnabled = isSelected;
        DeleteButton.IsEnabled = isSelected;
        // Writing to a file needs binary data on the selected item, not just a selection.
        TopFileViewInstance.FindByName<Button>("WriteToFileButton").IsEnabled = vm.SelectedItem?.Binary != null;
        UpdateCameraButtons();
    }

    private void UpdateCameraButtons()
    {
        bool isCamera = cameraVm.IsSelectCameraItem;
        // Writing to the camera needs a selected camera, a selected setting and a camera item the
        // camera view model reports as writable; the other camera buttons need only the camera.
        CameraWriteButton.IsEnabled = isCamera && vm.SelectedItem != null && cameraVm.IsWritableCameraItem;
        CameraReadButton.IsEnabled = isCamera;
        CameraChangeButton.IsEnabled = isCamera;
        CameraDeleteButton.IsEnabled = isCamera;
        CameraMacButton.IsEnabled = isCamera;
    }

    private async Task PushPage(PageManager.PAGE_TYPE inNextPage, Func<ContentPage> inCreatePage)
    {
        PageManager.Instance.NextPage = inNextPage;
        // Both are set before the page is built, so its constructor and view model can read them.
        PageManager.Instance.ParentPage = PageManager.PAGE_TYPE.PAGE_TOP;
        ContentPage page = inCreatePage();
        page.Disappearing += NextPage_Disappearing;
        await Navigation.PushAsync(page);
    }

    private void NextPage_Disappearing(object sender, EventArgs e)
    {
        // Disappearing also fires when the pushed page is covered by a page it opens; only a
        // NextPage of PAGE_TOP, as set by a page returning to its ParentPage, counts as coming
        // back here.
        if (PageManager.Instance.NextPage == PageManager.PAGE_TYPE.PAGE_TOP)
        {
            PageManager.Instance.CurrentPage = PageManager.PAGE_TYPE.PAGE_TOP;
            UpdateView();
        }
    }

    private async void OnNewSetting(object sender, EventArgs e)
    {
        // Runs before PushPage so the state it sets is in place when the wizard page is built.
        vm.EditNewData();
        await PushPage(PageManager.PAGE_TYPE.PAGE_WIZARD, () => new NetworkSettingWizardMainPage());
    }

    private async void OnEditSetting(object sender, EventArgs e)
    {
        if (vm.SelectedItem != null)
        {
            // Called before the network page is built, for the same reason as EditNewData.
            vm.SelectedItem.Select();
            await PushPage(PageManager.PAGE_TYPE.PAGE_NETWORK, () => new NetworkSettingMainPage());
        }
    }

    private void OnDeleteSetting(object sender, EventArgs e)
    {
        vm.Delete();
        // Reloads the list and sets the buttons from whatever is selected after the delete.
        UpdateView();
    }

    private async void OnCameraWrite(object sender, EventArgs e) => await OpenCameraSlots(CameraWftDatasViewModel.WftDataActionType.Write);

    private async void OnCameraRead(object sender, EventArgs e) => await OpenCameraSlots(CameraWftDatasViewModel.WftDataActionType.Read);

    private async void OnCameraChange(object sender, EventArgs e) => await OpenCameraSlots(CameraWftDatasViewModel.WftDataActionType.Change);

    private async void OnCameraDelete(object sender, EventArgs e) => await OpenCameraSlots(CameraWftDatasViewModel.WftDataActionType.Delete);

    private async Task OpenCameraSlots(CameraWftDatasViewModel.WftDataActionType inAction)
    {
        // When no camera connects, an alert is shown and no page is opened.
        if (!cameraVm.ConnectCameraWithUILock())
        {
            await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.CameraWftDatas_Msg_CamNotConnect, "", ENST.Resources.COMMON_Button_OK);
            return;
        }
        // The slot view model is built here, before PushPage, from the camera's selected set
        // number and its WFT data list, and the page is handed it.
        var slotVm = new CameraWftDatasViewModel(cameraVm.GetCurrentSelectSetNumber(), cameraVm.GetWftDataList(), inAction);
        await PushPage(PageManager.PAGE_TYPE.PAGE_CAMWFT, () => new CameraWftDatasMainPage(slotVm));
    }

    private async void OnCameraMacAddress(object sender, EventArgs e)
    {
        if (!cameraVm.ConnectCameraWithUILock())
        {
            await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.CameraWftDatas_Msg_CamNotConnect, "", ENST.Resources.COMMON_Button_OK);
            return;
        }
        await PushPage(PageManager.PAGE_TYPE.PAGE_CAMMAC, () => new CameraMacAddressPage(new CameraMacAddressViewModel()));
    }
}
