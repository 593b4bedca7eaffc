/*
 * Page that records its own type as the current page, clears the next page, and on each appearance
 * restores the parent page captured when it was built.
 */
namespace ENST.SettingDataSelect;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SettingDataSelectMainPage : ContentPage
{
    private PageManager.PAGE_TYPE parent;
    public SettingDataSelectMainPage(PageManager.PAGE_TYPE type)
	{
        PageManager.Instance.CurrentPage = type;
        PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_NONE;
        parent = PageManager.Instance.ParentPage;
        InitializeComponent();
	}

    protected override void OnAppearing()
    {
        PageManager.Instance.ParentPage = parent;
    }
}
