/*
 * Code-behind for a view that edits TCP/IP settings: it binds a view model, decides at
 * construction whether the IPv6 use choice is offered, and shows or hides address and DNS panels
 * as picker choices change. Save asks the view model to validate before storing, then sets the
 * page manager's next page and pops back; cancel hands off to the view model and pops the same
 * way. The onInitializing flag stops the address-mode handlers from resetting DNS settings while
 * the constructor runs. Address entries are validated when they lose focus, routed by StyleId to
 * the matching view-model check.
 */
using static DotnetEdsNIFParse.NIFParseWrap;

namespace ENST.TCPIPSetting;

/// <summary>
/// TCP/IP設定のメインビューからの処理クラス
/// </summary>
public partial class TCPIPSettingMainView : ContentView
{
    /// <summary>
    /// Created at field initialisation so it exists before InitializeComponent, and every handler
    /// reads the current picker selections from it.
    /// </summary>
    private TCPIPSettingViewModel vm = new TCPIPSettingViewModel();

    /// <summary>
    /// True only for the span of the constructor; cleared after VerifyMode so that later picker
    /// changes by the user do trigger the DNS reset.
    /// </summary>
    bool onInitializing = true;

    /// <summary>
    /// TCP/IP設定ビューのコンストラクタ
    /// </summary>
    public TCPIPSettingMainView()
	{
		InitializeComponent();
        BindingContext = vm;

        VerifyMode();
        onInitializing = false;
    }

    private void Content_SizeChanged(object sender, EventArgs e)
    {

    }

    private void VerifyMode()
    {
        // The IPv6 use choice is hidden only when settings are being edited, their transfer method
        // is not built-in wireless and the wireless connection type is share. For example,
        // built-in wireless stays visible whatever Ctyp is, and a null EditingNwst fails the
        // second part, so it stays visible too.
        if ((DataManager.Instance.EditingNwst == null || DataManager.Instance.EditingNwst.Nmtd != NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_BUILT_IN_WIRELESS)
            && DataManager.Instance.EditingNwst != null && DataManager.Instance.EditingNwst.Wset.Ctyp == NETWORK_WIRELESS_CONNECTION_N.NETWORK_WIRELESS_CONNECTION_SHARE)
        {
            Ipv6Use_Setting.IsVisible = false;
        }
        else
        {
            Ipv6Use_Setting.IsVisible = true;
        }
    }

    private void OnCancelButtonClicked(object sender, EventArgs e)
    {
        vm.OnCancel();
        // NextPage is set before the pop so the page returned to can see where to go next.
        PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_NWST;
        Navigation.PopAsync();
    }

    private async void OnSaveButtonClicked(object sender, EventArgs e)
    {
        // Values are stored only if CheckData passes; otherwise the view stays open with its
        // entries and an alert is shown.
        if (vm.CheckData())
        {
            vm.OnSave();
            PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_NWST;
            Navigation.PopAsync();
        }
        else
        {
            await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.COMMON_Msg_CannotSaveTitle, ENST.Resources.COMMON_Msg_CannotSaveMsg, ENST.Resources.COMMON_Button_OK);
        }


    }

    /// <summary>
    /// IPv6の使用の有無が変更された時に呼び出されるメソッド
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnChangeIPv6UseChoice(object sender, EventArgs e)
    {
        if (vm != null && vm.SelectedIPv6UseChoice != null)
        {
            // Label and frame always switch together; a null selection leaves both as they were.
            if (vm.SelectedIPv6UseChoice.Value)
            {
                IPv6_Label.IsVisible = true;
                IPv6_Frame.IsVisible = true;
            }
            else
            {
                IPv6_Label.IsVisible = false;
                IPv6_Frame.IsVisible = false;
            }
        }
    }

    /// <summary>
    /// IPv4アドレスを自動取得する or 手動設定する が変更された時に呼び出されるメソッド
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnChangeIPv4AutoOrManualChoice(object sender, EventArgs e)
    {
        if (vm != null && vm.SelectedIPv4AutoOrManualChoice != null)
        {

            // Both manual and DHCP-server-manual addressing need the fixed address fields; every
            // other value hides them.
            if (vm.SelectedIPv4AutoOrManualChoice.Value == NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_MANUAL || vm.SelectedIPv4AutoOrManualChoice.Value == NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_DHCP_SERVER_MANUAL)
            {
                IPv4_IPSetting.IsVisible = true;
            }
            else
            {
                IPv4_IPSetting.IsVisible = false;
            }

            // 初期化中以外は必ず初期化する
            if (!onInitializing)
            {
                // Runs only after construction, so a user's change of address mode re-initialises
                // the IPv4 DNS setting, while values shown at startup are left as loaded.
                vm.InitIpv4DnsSetting();
                // The DNS picker may keep its index while its item changes, which raises no
                // SelectedIndexChanged, so the DNS section is updated here.
                OnChangeIPv4DNSChoice(null, null);
            }
        }
    }
    /// <summary>
    /// IPv4DNSを自動取得する or 手動設定する が変更された時に呼び出されるメソッド
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnChangeIPv4DNSChoice(object sender, EventArgs e)
    {
        if (vm != null && vm.SelectedIPv4DNSChoice != null)
        {
            // Only manual DNS shows the server entry fields; any other value hides them.
            if (vm.SelectedIPv4DNSChoice.Value == NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_MANUAL)
            {
                IPv4DNSSetting.IsVisible = true;
            }
            else
            {
                IPv4DNSSetting.IsVisible = false;
            }
        }
    }

    /// <summary>
    /// IPv6アドレスを自動取得する or 手動設定する が変更された時に呼び出されるメソッド
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnChangeIPv6AutoOrManualChoice(object sender, EventArgs e)
    {
        if (vm != null && vm.SelectedIPv6AutoOrManualChoice != null)
        {
            // Auto is recognised by comparing the choice's Name with the localised Auto text, so
            // every other name shows the manual IPv6 fields.
            if (vm.SelectedIPv6AutoOrManualChoice.Name.Equals(ENST.Resources.COMMON_Picker_Choise_Auto))
            {
                IPv6_IPSetting.IsVisible = false;
            }
            else
            {
                IPv6_IPSetting.IsVisible = true;
            }

            // 初期化中以外は必ず初期化する処理を実施する
            if(!onInitializing)
            {
                // Mirrors the IPv4 path: the DNS setting is re-initialised and the DNS handler is
                // called directly with null arguments, which it does not read.
                vm.InitIpv6DnsSetting();
                OnChangeIPv6DNSChoice(null, null);
            }
        }
    }

    /// <summary>
    /// IPv6DNSを自動取得する or 手動設定する が変更された時に呼び出されるメソッド
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnChangeIPv6DNSChoice(object sender, EventArgs e)
    {
        if (vm != null && vm.SelectedIPv6DNSChoice != null)
        {
            if (vm.SelectedIPv6DNSChoice.Value == NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_MANUAL)
            {
                IPv6DNSSetting.IsVisible = true;
            }
            else
            {
                IPv6DNSSetting.IsVisible = false;
            }
        }
    }

    /// <summary>
    /// アドレス自由入力エントリーのフォーカス状態が変更された時に呼び出される
    /// フォーカスがない状態になった場合にテキストデータの検証をし、表示させる
    /// </summary>
    /// <param name="sender">送信元</param>
    /// <param name="e">イベント情報</param>
    private void Entry_Unfocused(object sender, FocusEventArgs e)
    {
        // 入力欄を取得
        Entry? entry = (Entry)sender;
        // The cast throws on a sender that is not an Entry, so this check only catches a null
        // sender.
        if (entry == null)
        {
            // 送信元がない場合は何もしない
            return;
        }
        // An entry whose StyleId matches none of these branches is not validated.
        if (entry.StyleId.Equals(Ipv4Adr_Entry.StyleId))
        {
            vm.CheckAndSetIpv4Adr();
        }
        else if (entry.StyleId.Equals(Ipv4Sbnm_Entry.StyleId))
        {
            vm.CheckAndSetIpv4Sbnm();
        }
        else if (entry.StyleId.Equals(Ipv4Gwad_Entry.StyleId))
        {
            vm.CheckAndSetIpv4Gwad();
        }
        else if (entry.StyleId.Equals(Ipv4Pdns_Entry.StyleId))
        {
            vm.CheckAndSetIpv4Pdns();
        }
        else if (entry.StyleId.Equals(Ipv6Adr_Entry.StyleId))
        {
            vm.CheckAndSetIpv6Adr();
        }
        else if (entry.StyleId.Equals(Ipv6pf_Entry.StyleId))
        {
            vm.CheckAndSetIpv6pf();
        }
        else if (entry.StyleId.Equals(Ipv6gw_Entry.StyleId))
        {
            vm.CheckAndSetIpv6gw();
        }
        else if (entry.StyleId.Equals(Ipv6pd_Entry.StyleId))
        {
            // The Ipv6pd_Entry field is checked by CheckAndSetIpv6dns.
            vm.CheckAndSetIpv6dns();
        }
    }
}
