/*
 * Registers this page with the shared PageManager when it is constructed, remembers the parent
 * page set at that moment, and restores it whenever the page appears.
 */
namespace ENST.NetworkSetting;

public partial class NetworkSettingMainPage : ContentPage
{
	PageManager.PAGE_TYPE parent=PageManager.PAGE_TYPE.PAGE_NONE;
	public NetworkSettingMainPage()
	{
        PageManager.Instance.CurrentPage = PageManager.PAGE_TYPE.PAGE_NETWORK;
        PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_NONE;
        parent = PageManager.Instance.ParentPage;

        InitializeComponent();
	}

    protected override void OnAppearing()
    {
        // Writes back the parent captured in the constructor, so ParentPage holds that value again
        // each time this page reappears.
        PageManager.Instance.ParentPage = parent;
    }
}
