/*
 * Shows the camera's MAC addresses for the built-in wireless, WFT wireless and Ethernet
 * interfaces, with a copy-to-clipboard button for each and a close button. A view model serves as
 * the binding context. Closing disconnects that view model from the camera, sets the top page as
 * the next page and pops back.
 */
namespace ENST.CameraMacAddress;


///
/// MACアドレス表示画面
///
public partial class CameraMacAddressView : ContentView
{
    private CameraMacAddressViewModel _vm;
    public CameraMacAddressViewModel vm
    {
        get => _vm;
        set
        {
            _vm = value;
            // Rebinding here keeps the view's bindings on a replacement view model instead of the
            // one created in the constructor.
            this.BindingContext = _vm;
        }
    }

    ///
    /// デフォルトコンストラクタ
    ///
    public CameraMacAddressView()
    {
        InitializeComponent();
        // The named labels exist only after InitializeComponent, so their texts are set after it.
        InitializeLabel();

        _vm = new CameraMacAddressViewModel();
        this.BindingContext = _vm;
    }

    ///
    /// 各コントロールのラベルを、リソースファイルの文言により設定します。
    ///
    private void InitializeLabel()
    {
        // Wifi
        this.WifiMacAddressLabel.Text = ENST.Resources.COMMON_Label_MacAddress + " (" + ENST.Resources.NwstSetting_Picker_Choise_NWInterface_InWireless + ")";
        // WFT
        this.WftMacAddressLabel.Text = ENST.Resources.COMMON_Label_MacAddress + " (" + ENST.Resources.NwstSetting_Picker_Choise_NWInterface_WFTWireless + ")";
        // Ether
        this.EthernetMacAddressLabel.Text = ENST.Resources.COMMON_Label_MacAddress + " (" + ENST.Resources.NwstSetting_Picker_Choise_NWInterface_Ether + ")";
    }

    ///
    /// クローズボタン押下処理
    ///
    /// イベント発生元のオブジェクト
    /// イベントの発生状況
    private void OnCancel(object sender, EventArgs e)
    {
        Close();
    }

    ///
    /// Wifiのコピーボタン押下処理
    ///
    /// イベント発生元のオブジェクト
    /// イベントの発生状況
    private void OnCopyWifiMacAddress(object sender, EventArgs e)
    {
        ClipboardUtil clp = new ClipboardUtil();
        if (clp != null)
        {
            // Copies the text the label currently displays rather than reading a value from the
            // view model.
            clp.SetClipboardString(WifiMacAddressValue.Text);
        }
    }

    ///
    /// WFTのコピーボタン押下処理
    ///
    /// イベント発生元のオブジェクト
    /// イベントの発生状況
    private void OnCopyWftMacAddress(object sender, EventArgs e)
    {
        ClipboardUtil clp = new ClipboardUtil();
        if (clp != null)
        {
            clp.SetClipboardString(WftMacAddressValue.Text);
        }
    }

    ///
    /// Etherのコピーボタン押下処理
    ///
    /// イベント発生元のオブジェクト
    /// イベントの発生状況
    private void OnCopyEthernetMacAddress(object sender, EventArgs e)
    {
        ClipboardUtil clp = new ClipboardUtil();
        if (clp != null)
        {
            clp.SetClipboardString(EthernetMacAddressValue.Text);
        }
    }

    ///
    /// カメラとの通信を切断し、前の画面に戻る
    ///
    private void Close()
    {
        // Communication with the camera ends before the page is left.
        _vm.Disconnect();

        // 前画面
        PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_TOP;
        // The pop is not awaited, so Close returns before the navigation finishes.
        Navigation.PopAsync();
    }
}
