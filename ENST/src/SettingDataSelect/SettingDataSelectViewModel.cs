/*
 * Builds rows for a selection list from the shared data stores, picking the source by the page
 * PageManager reports as current. Action boxes give rows with FTP details. Network settings give
 * rows with Ethernet or wireless details. Built-in wireless entries are dropped when the setting
 * being edited uses implicit FTPS on its first action box. Each row keeps its source entry's Id
 * with a title and two display lines. Any other current page gives an empty list.
 */
using System.ComponentModel;

using DotnetEdsNIFParse;

namespace ENST.SettingDataSelect;

// CLASS: 設定データ選択画面用ViewModelクラス
internal class SettingDataSelectViewModel : INotifyPropertyChanged
{
    // æ–°ã—ã„ä¼ç”¨æ›´æ–°ç›£è¦–ã®ãŸã‚ã®ã‚¤ãƒ™ãƒ³ãƒˆ
    public event PropertyChangedEventHandler? PropertyChanged;
    
    // プロパティ更新通知
    protected void NotifyPropertyChanged(string inName = "")
    {
        // With the default empty name, the INotifyPropertyChanged convention reads the event as a
        // change to all properties.
        var e = new PropertyChangedEventArgs(inName);
        if (PropertyChanged != null)
        {
            PropertyChanged(this, e);
        }
    }

    // --------------------------------------------
    // CONSTRUCTOR:
    //   コンストラクタ
    // --------------------------------------------
    public SettingDataSelectViewModel()
    {
        this.Initialize();
    }
    
    // --------------------------------------------
    // FUNCTION: Initialize
    //   データ初期化
    // --------------------------------------------
    public void Initialize()
    {
    }


    // --------------------------------------------
    // FUNCTION: CreateDataList
    //   リスト作成
    // OUTPUT:
    //   適用する設定データのリスト
    // --------------------------------------------
    public List<ListDataFormat> CreateDataList()
    {
        var dataList =        new List<ListDataFormat> ();

        // The result depends on CurrentPage, which must already be set. Only these two page types
        // add rows.
        switch (PageManager.Instance.CurrentPage)
        {
            case PageManager.PAGE_TYPE.PAGE_SELECT_ACTS:
                foreach (var actsBox in DataManager.Instance.ActsBoxDataStore.DataList)
                {
                    string content1;
                    string content2;

                    var dataTitle = actsBox.Anme_ForDisp;

                    // Only FTP mode fills the detail lines, and both read the current mode
                    // container. Every other mode keeps the title with two empty lines.
                    if (actsBox.Mode == NIFParseWrap.NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_FTP)
                    {
                        content1  = Resources.Box_Label_Ftsn + ": " + actsBox.CurrentActsModeContainer!.Ftfs.Ftsn;
                        content2  = Resources.Box_Label_Ftpm + ": " + FtpMode.FtpsModeString(actsBox.CurrentActsModeContainer.Ftpm);
                    }
                    else
                    {
                        content1 = "";
                        content2 = "";
                    }

                    dataList.Add(new ListDataFormat(actsBox.Id, dataTitle, content1, content2));
                }
                break;

            case PageManager.PAGE_TYPE.PAGE_SELECT_NWST:
                // FTPSの暗黙的モードで通信している場合はワイヤレス接続は選択肢に表示しない
                bool isImplicitFtps = false;
                // Implicit FTPS is judged only from the first action box of the setting being
                // edited. With no edited setting, no action boxes or no mode container, the flag
                // stays false and wireless entries are listed.
                NsetBox? editNset = DataManager.Instance.EditingNset;
                if (editNset != null)
                {
                    if (editNset.ActsBox != null && editNset.ActsBox.Count > 0)
                    {
                        ActsBox showingActsBox = editNset.ActsBox[0];
                        ActsModeContainer? modeContainer = showingActsBox.CurrentActsModeContainer;
                        if (modeContainer != null)
                        {
                            if (modeContainer.Ftpm == NIFParseWrap.NETWORK_FTPS_MODE_N.NETWORK_FTPS_MODE_IMPLICIT)
                            {
                                isImplicitFtps = true;
                            }
                        }
                    }
                }
                foreach (var nwstBox in DataManager.Instance.NwstBoxDataStore.DataList)
                {
                    // This drops only built-in wireless entries. Wireless AP entries are still
                    // shown under implicit FTPS.
                    if ((isImplicitFtps) && (nwstBox.Nmtd == NIFParseWrap.NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_BUILT_IN_WIRELESS))
                    {
                        continue;
                    }

                    string content1;
                    string content2;

                    var dataTitle = nwstBox.Nmme_ForDisp;

                    // Ethernet rows always show the addressing mode on line one. Line two holds
                    // the IP address only for manual or DHCP-server-manual addressing and is empty
                    // for any other mode.
                    if (nwstBox.Nmtd == NIFParseWrap.NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_ETHER)
                    {
                        content1  = Resources.Box_Label_Ipat + ": " + NetworkIpSetting.ModeString(nwstBox.Ipv4.Ipat);

                        if ((nwstBox.Ipv4.Ipat == NIFParseWrap.NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_MANUAL)
                        ||  (nwstBox.Ipv4.Ipat == NIFParseWrap.NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_DHCP_SERVER_MANUAL))
                        {
                            content2  = Resources.Box_Label_Ipad + ": " + NetworkCommonUtil.ConvertIPv4ByteToStr(nwstBox.Ipv4.Ipad);
                        }
                        else
                        {
                            content2 = "";
                        }
                    }
                    else if ((nwstBox.Nmtd == NIFParseWrap.NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_BUILT_IN_WIRELESS   )
                          || (nwstBox.Nmtd == NIFParseWrap.NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_WIRELESS_AP) )
                    {
                        content1  = Resources.Box_Label_SSID + ": " + nwstBox.Wset.SSID;
                        content2  = Resources.Box_Label_Ctyp + ": " + NetworkWirelessConnection.ModeString(nwstBox.Wset.Ctyp); ;
                    }
                    else
                    {
                        // Transfer methods other than Ethernet and the two wireless kinds show
                        // only the title.
                        content1 = "";
                        content2 = "";
                    }

                    // The row carries the box Id, so a selected row can be matched to the stored
                    // entry it came from.
                    dataList.Add(new ListDataFormat(nwstBox.Id, dataTitle, content1, content2));
                }
                break;
        }

        return dataList;
    }
    

    // --------------------------------------------
    // CLASS: ListDataFormat
    //   リスト表示用データフォーマット
    // --------------------------------------------
    public class ListDataFormat
    {
        // ID
        public Guid     Id { get; }      

        // データタイトル
        public String DataTitle { get; }      
        
        // 表示内容1行目
        public String Content1  { get; }      

        // 表示内容2行目
        public String Content2  { get; }      

        /// <summary>
        /// Every property is get-only and set once here, so a row cannot change after it is built.
        /// </summary>
        public ListDataFormat(Guid id, string dataTitle, string content1, string content2)
        {
            Id      = id;
            DataTitle     = dataTitle;
            Content1  = content1;
            Content2  = content2;
        }
    }
}
