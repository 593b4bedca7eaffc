/*
 * Shows a camera MAC address page: it marks itself as current in the shared PageManager, remembers
 * the parent page, and starts the lookup on the injected view model.
 */
using Microsoft.Maui.Controls.Xaml;

namespace ENST.CameraMacAddress;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CameraMacAddressPage : ContentPage
{
    private PageManager.PAGE_TYPE parent;
    public CameraMacAddressPage(CameraMacAddressViewModel inViewModel)
    {
        PageManager.Instance.CurrentPage = PageManager.PAGE_TYPE.PAGE_CAMMAC;
        PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_NONE;

        parent = PageManager.Instance.ParentPage;

        InitializeComponent();

        CameraMacAddressView.vm = inViewModel;
        inViewModel.getMacAddress();
    }

    protected override void OnAppearing()
    {
        // Each time the page appears, this puts back the ParentPage value captured in the
        // constructor, overwriting whatever the shared manager holds at that point.
        PageManager.Instance.ParentPage = parent;
    }
}
