/*
 * Marks the TCP/IP page as current with no next page, keeps the parent page captured at
 * construction, and writes it back to PageManager whenever the page appears again.
 */
using Microsoft.Maui.Controls;

namespace ENST.TCPIPSetting
{
    public partial class TCPIPSettingMainPage : ContentPage
    {
        private PageManager.PAGE_TYPE parent;
        public TCPIPSettingMainPage()
        {
            PageManager.Instance.CurrentPage = PageManager.PAGE_TYPE.PAGE_TCPIP;
            PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_NONE;
            parent = PageManager.Instance.ParentPage;
            this.InitializeComponent();
        }
        protected override void OnAppearing()
        {
            PageManager.Instance.ParentPage = parent; //他画面に遷移後の復帰したときに必要
        }
    }
}
