/*
 * Shows the network settings page. On construction it marks this page as current in the shared
 * PageManager, clears the next page and saves the parent page it was opened from. Each time the
 * page appears, it writes that saved parent back.
 */
namespace ENST.NwstSetting;

// CLASS: ネットワーク設定画面
public partial class NwstSettingMainPage : ContentPage
{
    PageManager.PAGE_TYPE parent;

    public NwstSettingMainPage()
	{
		PageManager.Instance.CurrentPage = PageManager.PAGE_TYPE.PAGE_NWST;
		PageManager.Instance.NextPage    = PageManager.PAGE_TYPE.PAGE_NONE;

		// Captured before anything else can open from here and change ParentPage.
		parent = PageManager.Instance.ParentPage;

		
		InitializeComponent();
	}

    // --------------------------------------------
    // FUNCTION: OnAppearing
    //   この画面が開いたときに実行
    // --------------------------------------------
    protected override void OnAppearing()
    {
        // この画面から戻る場合は戻り先に戻るように設定
        PageManager.Instance.ParentPage = parent;
    }
}
