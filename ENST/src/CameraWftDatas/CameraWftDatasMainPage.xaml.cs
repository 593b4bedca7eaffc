/*
 * Hosts the camera WFT data view: it registers itself with PageManager as the current page, and
 * restores the parent page it saw at construction each time it reappears.
 */
using Microsoft.Maui.Controls;
using System.Xml.Serialization;

namespace ENST.CameraWftDatas;

public partial class CameraWftDatasMainPage : ContentPage
{
    PageManager.PAGE_TYPE parent;

    public CameraWftDatasMainPage(CameraWftDatasViewModel inViewModel)
    {
        PageManager.Instance.CurrentPage = PageManager.PAGE_TYPE.PAGE_CAMWFT;
        PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_NONE;

        // The parent is captured before anything else can change it, so OnAppearing can put it
        // back.
        parent = PageManager.Instance.ParentPage;
        InitializeComponent();


        CameraWftDatasMainView.vm = inViewModel;
    }

    protected override void OnAppearing()
    {
        PageManager.Instance.ParentPage = parent;
    }
}
