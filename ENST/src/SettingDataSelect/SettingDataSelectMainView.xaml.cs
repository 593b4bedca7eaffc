/*
 * Shows a list of setting data from the view model and lets the user pick one entry for either the
 * ACTS or the NWST flow, chosen by the current page in the shared PageManager. Tapping a row only
 * records it; Select passes its Id to the matching data store and clears that flow's cancel flag,
 * while Cancel sets the flag instead. Both buttons then set the wizard as the next page and pop
 * navigation. The list and heading are filled once at construction, so CurrentPage must already be
 * set when this view is created.
 */
namespace ENST.SettingDataSelect;

/// <summary>
/// SettingDataSelectMainView
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SettingDataSelectMainView : ContentView
{
    /// <summary>
    /// Created with the view; it is both the binding context and the source of the list items.
    /// </summary>
    private SettingDataSelectViewModel vm = new SettingDataSelectViewModel();

    /// <summary>
    /// constractor
    /// </summary>
    public SettingDataSelectMainView()
    {
        InitializeComponent();

        this.BindingContext = vm;
        Initialize();
    }

    /// <summary>
    /// Initialize
    /// </summary>
    private void Initialize()
    {
        UpdateView();
    }

    /// <summary>
    /// UpdateView
    /// </summary>
    private void UpdateView()
    {
        DATA_LIST.ItemsSource = vm.CreateDataList();

        // Any page type other than the two setting flows leaves the heading blank and logs an
        // error.
        switch (PageManager.Instance.CurrentPage)
        {
            case PageManager.PAGE_TYPE.PAGE_SELECT_ACTS:
                VIEW_LABEL.Text = ENST.Resources.NetworkSettingActs_Label_ActsSetting;
                break;
            case PageManager.PAGE_TYPE.PAGE_SELECT_NWST:
                VIEW_LABEL.Text = ENST.Resources.NetworkSettingNwst_Label_NwstSetting;
                break;
            default:
                VIEW_LABEL.Text = "";
                System.Console.WriteLine("Error@UpdateView, pageType is unknown");
                break;
        }

        return;
    }

    /// <summary>
    /// Btn_Cancel_Clicked
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Btn_Cancel_Clicked(object sender, EventArgs e)
    {
        // An unknown page sets no cancel flag but still navigates back to the wizard.
        switch (PageManager.Instance.CurrentPage)
        {
            case PageManager.PAGE_TYPE.PAGE_SELECT_ACTS:
                PageManager.Instance.IsActsSettingCancel = true;
                break;
            case PageManager.PAGE_TYPE.PAGE_SELECT_NWST:
                PageManager.Instance.IsNwstSettingCancel = true;
                break;
            default:
                break;
        }

        PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_WIZARD;

        Navigation.PopAsync();
    }

    /// <summary>
    /// Btn_Select_Clicked
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void Btn_Select_Clicked(object sender, EventArgs e)
    {

        // Nothing tapped yet: show an alert and stay on this page without touching any store.
        if (SelectedData == null)
        {
            await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.COMMON_Msg_Error, ENST.Resources.CameraWftDatas_Msg_NotSelect, ENST.Resources.COMMON_Button_OK);
            return;
        }

        switch (PageManager.Instance.CurrentPage)
        {
            case PageManager.PAGE_TYPE.PAGE_SELECT_ACTS:
                PageManager.Instance.IsActsSettingCancel = false;
                DataManager.Instance.ActsBoxDataStore.Select(SelectedData.Id);
                break;
            case PageManager.PAGE_TYPE.PAGE_SELECT_NWST:
                PageManager.Instance.IsNwstSettingCancel = false;
                DataManager.Instance.NwstBoxDataStore.Select(SelectedData.Id);
                break;
            default:
                break;
        }

        PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_WIZARD;

        Navigation.PopAsync();
    }

    /// <summary>
    /// Holds the most recently tapped row and stays null until the first tap.
    /// </summary>
    private SettingDataSelectViewModel.ListDataFormat? SelectedData { get; set; } = null;

    /// <summary>
    /// DATA_LIST_ItemTapped
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void DATA_LIST_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        // Reads the list's selected item; when it is null, the earlier choice is kept.
        SettingDataSelectViewModel.ListDataFormat data = (SettingDataSelectViewModel.ListDataFormat)DATA_LIST.SelectedItem!;
        if (data == null) return;

        SelectedData = data;
    }
}
