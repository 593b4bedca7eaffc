/*
 * Marks the wizard as the current page with no next page, and keeps the parent page read at
 * construction so it can be put back into PageManager each time the page appears.
 */
namespace ENST.NetworkSettingWizard;

public partial class NetworkSettingWizardMainPage : ContentPage
{

  private PageManager.PAGE_TYPE parent = PageManager.PAGE_TYPE.PAGE_NONE;
	public NetworkSettingWizardMainPage()
	{       
    PageManager.Instance.CurrentPage = PageManager.PAGE_TYPE.PAGE_WIZARD;
    PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_NONE;
    parent = PageManager.Instance.ParentPage;
    InitializeComponent();
	}
  protected override void OnAppearing()
  {
    PageManager.Instance.ParentPage = parent;
  }
}
