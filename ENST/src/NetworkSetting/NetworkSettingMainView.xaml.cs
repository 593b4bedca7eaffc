namespace ENST.NetworkSetting;

/// <summary>
/// Edits the selected setting's network set: its name, transfer settings and network profile.
/// Save writes them into the setting and cancel leaves it as it was; both go back to the opener.
/// </summary>
public partial class NetworkSettingMainView : ContentView
{
    // Built before the views inside, which read the set it prepares for editing.
    private NetworkSettingViewModel vm = new NetworkSettingViewModel();

    public NetworkSettingMainView()
    {
        InitializeComponent();
        BindingContext = vm;
    }

    private void Entry_Unfocused(object sender, FocusEventArgs e)
    {
        vm.CheckAndSetNSETName();
    }

    /// <summary>
    /// A name that fails its check keeps the page open with the name's message shown.
    /// </summary>
    private async void OnSaveButtonClicked(object sender, EventArgs e)
    {
        if (vm.CheckData())
        {
            NetworkSettingActsSettingView.Save();
            NetworkSettingNwstSettingView.Save();
            vm.Save();
            PageManager.Instance.NextPage = PageManager.Instance.ParentPage;
            await Navigation.PopAsync();
        }
    }

    private async void OnCancelButtonClicked(object sender, EventArgs e)
    {
        vm.Cancel();
        PageManager.Instance.NextPage = PageManager.Instance.ParentPage;
        await Navigation.PopAsync();
    }
}
