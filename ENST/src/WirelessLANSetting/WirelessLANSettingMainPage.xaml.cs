/*
 * Code-behind for the wireless LAN settings page, which records itself as the current page in the
 * shared PageManager and keeps the parent page it was opened from.
 */
#nullable disable
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.StyleSheets;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace ENST.WirelessLANSetting
{
    #region XAMLファイル
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WirelessLANSettingMainPage : ContentPage
    {
        /// <summary>
        /// PageManager.ParentPage as it was when this page was built.
        /// </summary>
        PageManager.PAGE_TYPE parent;

        public WirelessLANSettingMainPage()
        {
            PageManager.Instance.CurrentPage = PageManager.PAGE_TYPE.PAGE_WIRELESS;
            PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_NONE;
            parent = PageManager.Instance.ParentPage;

            InitializeComponent();
        }
       
        protected override void OnAppearing()
        {
            // Puts the saved parent back on every appearance, so any change made to
            // PageManager.ParentPage while other pages were shown is undone when this page shows
            // again.
            PageManager.Instance.ParentPage = parent;
        }
    }

    #endregion
}
