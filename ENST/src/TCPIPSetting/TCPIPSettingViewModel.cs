/*
 * Backs a TCP/IP settings screen. Picker lists and text fields are filled from a network-setting
 * object built from DataManager's EditingNwst, and every accepted choice or entry is written
 * straight back into that object. Pickers are set up before text fields. Each DNS picker is built
 * only after its address-mode picker, because its list depends on the chosen mode. Text is checked
 * only when a CheckAndSet method runs; each keeps a validity flag that drives a bound error
 * message. CheckData runs the checks and decides pass or fail from the fields the current modes
 * use, and OnSave hands the object back to DataManager.
 */
using CommunityToolkit.Maui.Views;
using ENST.SettingDataSelect;
using System.Collections.Generic;
using static DotnetEdsNIFParse.NIFParseWrap;

using DotnetEdsNIFParse;

using System.ComponentModel;

namespace ENST.TCPIPSetting
{
    /// <summary>
    /// Raises PropertyChanged for every bound value, including the read-only error messages and the
    /// replaced DNS lists, so the view refreshes them.
    /// </summary>
    class TCPIPSettingViewModel:INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Builds the event arguments for the given name and raises the event only when a handler
        /// is attached.
        /// </summary>
        protected void NotifyPropertyChanged(string inName)
        {
            PropertyChangedEventArgs e = new PropertyChangedEventArgs(inName);
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        public class PickerDataModel
        {
            public string DataName { get; set; }

        }

        /// <summary>
        /// Setting object that all pickers and inputs read from and write to; it is rebuilt by
        /// Initialize and passed to DataManager by OnSave.
        /// </summary>
        private NwstBox nwstEditingData;
        /// <summary>
        /// The choice lists are created before Initialize because the Init methods add to them. The
        /// DNS lists must also be non-null here, since their picker builders call Clear on them
        /// first.
        /// </summary>
        public TCPIPSettingViewModel()
        {
            IPv6UseChoiceList = new List<Ipv6UseSetting>();
            IPv4AutoOrManualChoiceList = new List<NetworkIpSetting>();
            IPv4DNSChoiceList = new List<NetworkDnsSetting>();
            IPv6AutoOrManualChoiceList = new List<CommonPickerListName>();
            IPv6DNSChoiceList = new List<NetworkDnsSetting>();
            Initialize();
        }
        private void Initialize()
        {
            // Built first, because every later Init step reads it.
            nwstEditingData = new NwstBox(DataManager.Instance.EditingNwst);
            InitializeErrMsg();
            InitializePicker();
            InitializeInput();
        }
        /// <summary>
        /// The flags start true, so no error message shows until a CheckAndSet method first rejects
        /// input.
        /// </summary>
        private void InitializeErrMsg()
        {
            isValidIpv4Adr = true;
            isValidIpv4Sbnm = true;
            isValidIpv4Gwad = true;
            isValidIpv4Pdns = true;
            isValidIpv6V6ad = true;
            isValidIpv6V6gw = true;
            isValidIpv6V6pd = true;
            isValidIpv6V6pf = true;
        }
        /// <summary>
        /// Order matters. The IPv4 DNS step reads SelectedIPv4AutoOrManualChoice set by
        /// InitIpv4Setting, and the IPv6 DNS step reads SelectedIPv6AutoOrManualChoice set by
        /// InitIpv6Setting; before those run, the selections are null.
        /// </summary>
        private void InitializePicker()
        {
            InitIpv6UseSetting();
            InitIpv4Setting();
            InitIpv4DnsSetting();
            InitIpv6Setting();
            InitIpv6DnsSetting();
        }
        /// <summary>
        /// Text fields are only filled from stored values here. Nothing is validated or written
        /// back until a CheckAndSet call.
        /// </summary>
        private void InitializeInput()
        {
            InitIpv4AdrInput();
            InitIpv4SbnmInput();
            InitIpv4GwadInput();
            InitIpv4PdnsInput();
            InitIpv6AdrInput();
            InitIpv6PrefixInput();
            InitIpv6GwadInput();
            InitIpv6PdnsInput();
        }
        #region IPv6利用設定
        /// <summary>
        /// Offers off (the default) and on. The stored V6us picks the matching item, and with no
        /// match the default is selected; since the setter writes back, V6us matches the selection
        /// afterwards.
        /// </summary>
        private void InitIpv6UseSetting()
        {
            Ipv6UseSetting? defaultSettingData = new Ipv6UseSetting(false);
            IPv6UseChoiceList.Add(defaultSettingData);
            IPv6UseChoiceList.Add(new Ipv6UseSetting(true));
            bool isSelected = false;
            if (nwstEditingData != null)
            {
                // The loop has no break: if more than one item matched, the last match would stay
                // selected. The same holds for the other selection loops.
                foreach (Ipv6UseSetting item in this.IPv6UseChoiceList)
                {
                    if (item.Value == nwstEditingData.V6us)
                    {
                        this.SelectedIPv6UseChoice = item;
                        isSelected = true;
                    }
                }
            }
            if (!isSelected)
            {
                this.SelectedIPv6UseChoice = defaultSettingData;
            }
        }
        public List<Ipv6UseSetting> IPv6UseChoiceList { get; }
        private Ipv6UseSetting _selectedIPv6UseChoice;
        public Ipv6UseSetting SelectedIPv6UseChoice
        {
            get
            {
                return _selectedIPv6UseChoice;
            }
            set
            {
                // Null and a repeat of the current choice are ignored. Otherwise the choice is
                // stored, V6us is updated at once and the change is announced.
                if (value != null && value != _selectedIPv6UseChoice)
                {
                    _selectedIPv6UseChoice = value;
                    nwstEditingData.V6us = value.Value;
                    NotifyPropertyChanged(nameof(SelectedIPv6UseChoice));
                }
            }
        }
        #endregion
        #region ipv4 接続設定

        private void InitIpv4Setting() 
        {
            
            NetworkIpSetting defaultSettingData = null;
            // Access point mode or a wireless-LAN-only transfer method offers auto (the default)
            // and manual. Every other case offers manual (the default) and auto.
            if (nwstEditingData.Wset.Ctyp == NETWORK_WIRELESS_CONNECTION_N.NETWORK_WIRELESS_CONNECTION_MICRO_AP_MANUAL || nwstEditingData.Nmtd == NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_BUILT_IN_WIRELESS)
            {//以下のいずれかの場合 
                //アクセスポイント モード が有効 →自動固定
                //無線lanのみ有効である場合 →自動固定
                defaultSettingData = new NetworkIpSetting(NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_DHCP_CLIENT);
                this.IPv4AutoOrManualChoiceList.Add(defaultSettingData);
                this.IPv4AutoOrManualChoiceList.Add(new NetworkIpSetting(NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_MANUAL));//自動初期値手動可能
            }
            else 
            {
                defaultSettingData = new NetworkIpSetting(NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_MANUAL);
                this.IPv4AutoOrManualChoiceList.Add(defaultSettingData);
                this.IPv4AutoOrManualChoiceList.Add(new NetworkIpSetting(NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_DHCP_CLIENT));//手動初期値自動可能
            }                           

            bool isSelected = false;
            if (nwstEditingData != null)
            {
                // Only DHCP client and manual are listed. A stored Ipat of any other value, for
                // example DHCP_SERVER_MANUAL, finds no item and is replaced by the default through
                // the setter.
                foreach (NetworkIpSetting item in this.IPv4AutoOrManualChoiceList)
                {
                    if (item.Value == nwstEditingData.Ipv4.Ipat)
                    {
                        this.SelectedIPv4AutoOrManualChoice = item;
                        isSelected = true;
                    }
                }
            }
            if (!isSelected)
            {
                this.SelectedIPv4AutoOrManualChoice = defaultSettingData;
            }
        }
       
        public List<NetworkIpSetting> IPv4AutoOrManualChoiceList { get; }
        private NetworkIpSetting _selectedIPv4AutoOrManualChoice;
        public NetworkIpSetting SelectedIPv4AutoOrManualChoice
        {
            get
            {
                return _selectedIPv4AutoOrManualChoice;
            }
            set
            {

                // Writes Ipat as soon as a mode is picked. The DNS picker is not rebuilt here,
                // only in InitIpv4DnsSetting.
                if (value != null && value != _selectedIPv4AutoOrManualChoice)
                {
                    _selectedIPv4AutoOrManualChoice = value;
                    nwstEditingData.Ipv4.Ipat = value.Value;
                    NotifyPropertyChanged(nameof(SelectedIPv4AutoOrManualChoice));
                }
            }
        }

        private string _inputIpv4AdrText;
        /// <summary>
        /// Leaves the text unset when no address is stored, so the field starts empty instead of
        /// showing a converted value.
        /// </summary>
        private void InitIpv4AdrInput()
        {
            if (nwstEditingData.Ipv4.Ipad != null)
            {
                InputIpv4AdrText = NetworkCommonUtil.ConvertIPv4ByteToStr(nwstEditingData.Ipv4.Ipad);
            };
        }
        public string InputIpv4AdrText
        {
            get { return _inputIpv4AdrText; }
            set
            {
                // Null is ignored, so once set the text stays non-null. The value is not checked
                // here, only by CheckAndSetIpv4Adr.
                if (value != null)
                {
                    _inputIpv4AdrText = value;
                    NotifyPropertyChanged(nameof(InputIpv4AdrText));
                }
            }
        }
        bool isValidIpv4Adr;
        /// <summary>
        /// A null result from the converter means the text was rejected. On success the bytes
        /// replace Ipad and the flag clears the message; on failure Ipad keeps its old value. The
        /// message property is announced in both cases.
        /// </summary>
        public void CheckAndSetIpv4Adr()
        {
            byte[] value= NetworkCommonUtil.ConvertIPv4StrToByte(_inputIpv4AdrText);
            if (value != null)
            {
                isValidIpv4Adr = true;
                nwstEditingData.Ipv4.Ipad = value;
            }
            else
            {
                isValidIpv4Adr = false;
            }
            NotifyPropertyChanged(nameof(Ipv4AdrInvalidMessage));
        }
        /// <summary>
        /// Empty while the last check passed or none has run yet; otherwise the shared
        /// invalid-input resource text.
        /// </summary>
        public string Ipv4AdrInvalidMessage
        {
            get
            {
                if (isValidIpv4Adr)
                {
                    return "";
                }
                else
                {
                    return ENST.Resources.COMMON_Msg_Invalid_Input;
                }

            }
        }

        private string _inputIpv4SbnmText;
        /// <summary>
        /// Same flow as the address: the mask is shown only if one is stored.
        /// </summary>
        private void InitIpv4SbnmInput()
        {
            if (nwstEditingData.Ipv4.Sbnm != null)
            {
                InputIpv4SbnmText = NetworkCommonUtil.ConvertIPv4ByteToStr(nwstEditingData.Ipv4.Sbnm);
            };
        }
        public string InputIpv4SbnmText
        {
            get { return _inputIpv4SbnmText; }
            set
            {
                if (value != null)
                {
                    _inputIpv4SbnmText = value;
                    NotifyPropertyChanged(nameof(InputIpv4SbnmText));
                }
            }
        }
        bool isValidIpv4Sbnm;
        /// <summary>
        /// A rejected entry leaves Sbnm unchanged and sets the flag that Ipv4SbnmInvalidMessage
        /// reads.
        /// </summary>
        public void CheckAndSetIpv4Sbnm()
        {
            byte[] value = NetworkCommonUtil.ConvertIPv4StrToByte(_inputIpv4SbnmText);
            if (value != null)
            {
                isValidIpv4Sbnm = true;
                nwstEditingData.Ipv4.Sbnm = value;
            }
            else
            {
                isValidIpv4Sbnm = false;
            }
            NotifyPropertyChanged(nameof(Ipv4SbnmInvalidMessage));
        }
        public string Ipv4SbnmInvalidMessage
        {
            get
            {
                if (isValidIpv4Sbnm)
                {
                    return "";
                }
                else
                {
                    return ENST.Resources.COMMON_Msg_Invalid_Input;
                }

            }
        }

        private string _inputIpv4GwadText;
        private void InitIpv4GwadInput()
        {
            if (nwstEditingData.Ipv4.Gwad != null)
            {
                InputIpv4GwadText = NetworkCommonUtil.ConvertIPv4ByteToStr(nwstEditingData.Ipv4.Gwad);
            };
        }
        public string InputIpv4GwadText
        {
            get { return _inputIpv4GwadText; }
            set
            {
                if (value != null)
                {
                    _inputIpv4GwadText = value;
                    NotifyPropertyChanged(nameof(InputIpv4GwadText));
                }
            }
        }
        bool isValidIpv4Gwad;
        public void CheckAndSetIpv4Gwad()
        {
            byte[] value = NetworkCommonUtil.ConvertIPv4StrToByte(_inputIpv4GwadText);
            if (value != null)
            {
                isValidIpv4Gwad = true;
                nwstEditingData.Ipv4.Gwad = value;
            }
            else if (_inputIpv4GwadText == "")
            {
                isValidIpv4Gwad = true;
                nwstEditingData.Ipv4.Gwad = NetworkCommonUtil.ConvertIPv4StrToByte("0.0.0.0");
            }
            else
            {
                isValidIpv4Gwad = false;
            }
            NotifyPropertyChanged(nameof(Ipv4GwadInvalidMessage));
        }
        public string Ipv4GwadInvalidMessage
        {
            get
            {
                if (isValidIpv4Gwad)
                {
                    return "";
                }
                else
                {
                    return ENST.Resources.COMMON_Msg_Invalid_Input;
                }

            }
        }
        #endregion
        #region ipv4 DNS取得設定
        /// <summary>
        /// IP v4 DNS取得選択用入力
        /// </summary>
        public void InitIpv4DnsSetting()
        {
            // With a manual address (MANUAL, or a stored DHCP_SERVER_MANUAL) the DHCP-auto DNS
            // option is left out. Otherwise it is offered.
            // The stored choice is read first: a bound picker pushes an item of the new list into
            // SelectedIPv4DNSChoice as soon as the list is replaced.
            NETWORK_DNS_SETTING_N dnss = nwstEditingData.Ipv4.Dnss;
            if (this.SelectedIPv4AutoOrManualChoice.Value == NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_MANUAL|| this.SelectedIPv4AutoOrManualChoice.Value == NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_DHCP_SERVER_MANUAL)//手動の場合
            {
                //手動回線は自動取得項目を非表示
                InitIpv4DnsPicker(false);
            }
            else
            {
                InitIpv4DnsPicker(true);
            }


            bool isSelected = false;
            if (nwstEditingData != null)
            {
                foreach (NetworkDnsSetting item in this.IPv4DNSChoiceList)
                {
                    if (item.Value == dnss)
                    {
                        this.SelectedIPv4DNSChoice = item;
                        isSelected = true;
                    }
                }
            }
            // The fallback takes the first item: AUTO when auto is offered, otherwise MANUAL.
            // Example: a stored Dnss of AUTO with a manual address gives the list MANUAL, NO_USE,
            // so nothing matches, MANUAL is selected and the setter writes MANUAL into Dnss.
            if (!isSelected)
            {
                this.SelectedIPv4DNSChoice = IPv4DNSChoiceList[0];
            }
        }

        /// <summary>
        /// Empties the old list, assigns a fresh one and announces the property so a bound picker
        /// takes the new instance. The item order is AUTO (if allowed), MANUAL, NO_USE, which sets
        /// what index 0 means for the fallback.
        /// </summary>
        private void InitIpv4DnsPicker(bool isAutoEnable)
        {
            IPv4DNSChoiceList.Clear();
            IPv4DNSChoiceList = new List<NetworkDnsSetting>();
            if(isAutoEnable)
            {
                IPv4DNSChoiceList.Add(new NetworkDnsSetting(NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_AUTO));//3 自動取得選択

            }
            IPv4DNSChoiceList.Add(new NetworkDnsSetting(NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_MANUAL));//2手動で設定
            IPv4DNSChoiceList.Add(new NetworkDnsSetting(NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_NO_USE));//1使用しない
            NotifyPropertyChanged(nameof(IPv4DNSChoiceList));
        }
        
        /// <summary>
        /// IP v4 DNS取得選択用候補
        /// </summary>
        public List<NetworkDnsSetting> IPv4DNSChoiceList { get; private set; }

        private NetworkDnsSetting _selectedIPv4DNSChoice;
        /// <summary>
        /// IP v4 DNS取得選択用 選択項目
        /// </summary>
        public NetworkDnsSetting SelectedIPv4DNSChoice
        {
            get
            {
                return _selectedIPv4DNSChoice;
            }
            set
            {
                // Writes Dnss right away, which is how the fallback in InitIpv4DnsSetting replaces
                // a stored choice that is not offered.
                if (value != null && value != _selectedIPv4DNSChoice)
                {
                    _selectedIPv4DNSChoice = value;
                    nwstEditingData.Ipv4.Dnss = value.Value;
                    NotifyPropertyChanged(nameof(SelectedIPv4DNSChoice));
                }
            }
        }

        private string _inputIpv4PdnsText;
        private void InitIpv4PdnsInput()
        {
            if (nwstEditingData.Ipv4.Pdns != null)
            {
                InputIpv4PdnsText = NetworkCommonUtil.ConvertIPv4ByteToStr(nwstEditingData.Ipv4.Pdns);
            };
        }

        public string InputIpv4PdnsText
        {
            get { return _inputIpv4PdnsText; }
            set
            {
                if (value != null)
                {
                    _inputIpv4PdnsText = value;
                    NotifyPropertyChanged(nameof(InputIpv4PdnsText));
                }
            }
        }
        bool isValidIpv4Pdns;
        /// <summary>
        /// Same accept-or-keep flow as the address; an empty entry gets no special case here,
        /// unlike the gateway. CheckData counts this flag only when DNS is manual.
        /// </summary>
        public void CheckAndSetIpv4Pdns()
        {
            byte[] value = NetworkCommonUtil.ConvertIPv4StrToByte(_inputIpv4PdnsText);
            if (value != null)
            {
                isValidIpv4Pdns = true;
                nwstEditingData.Ipv4.Pdns = value;
            }
            else
            { 
                isValidIpv4Pdns = false;
            }
            NotifyPropertyChanged(nameof(Ipv4PdnsInvalidMessage));
        }
        public string Ipv4PdnsInvalidMessage
        {
            get
            {
                if (isValidIpv4Pdns)
                {
                    return "";
                }
                else
                {
                    return ENST.Resources.COMMON_Msg_Invalid_Input;
                }

            }
        }


        #endregion

        #region ipv6 接続設定
        /// <summary>
        /// IP v6 割当て選択用入力
        /// </summary>
        private void InitIpv6Setting()
        {
            
           
            // Choices are identified by their localized resource names, not by values; the auto
            // name is the first item and the default.
            CommonPickerListName defaultSettingData = new CommonPickerListName(ENST.Resources.COMMON_Picker_Choise_Auto);
            this.IPv6AutoOrManualChoiceList.Add(defaultSettingData);
            this.IPv6AutoOrManualChoiceList.Add(new CommonPickerListName(ENST.Resources.COMMON_Picker_Choise_Manual));//自動初期値手動可能

            bool isSelected = false;
            if (nwstEditingData != null)
            {
                // Ivms true selects the item named with the manual resource string, and false the
                // one named with the auto string.
                bool isManual = nwstEditingData.Ipv6.Ivms;
                foreach (CommonPickerListName item in this.IPv6AutoOrManualChoiceList)
                {
                    if ((isManual && item.Name.Equals(ENST.Resources.COMMON_Picker_Choise_Manual)) ||
                        (!isManual && item.Name.Equals(ENST.Resources.COMMON_Picker_Choise_Auto)))
                    {
                        this.SelectedIPv6AutoOrManualChoice = item;
                        isSelected = true;
                    }
                }
            }
            if (!isSelected)
            {
                this.SelectedIPv6AutoOrManualChoice = defaultSettingData;
            }
        }
        /// <summary>
        /// IP v6 割当て選択用候補
        /// </summary>            
        public List<CommonPickerListName> IPv6AutoOrManualChoiceList { get; }
        private CommonPickerListName _selectedIPv6AutoOrManualChoice;
        /// <summary>
        /// IP v6 割当て選択用 選択項目
        /// </summary>
        public CommonPickerListName SelectedIPv6AutoOrManualChoice
        {
            get
            {
                return _selectedIPv6AutoOrManualChoice;
            }
            set
            {
                if (value != null && value != _selectedIPv6AutoOrManualChoice)
                {
                    _selectedIPv6AutoOrManualChoice = value;
                    // Ivms is derived from the name: only the manual resource string sets it true,
                    // and any other name sets it false.
                    if(value.Name.Equals( ENST.Resources.COMMON_Picker_Choise_Manual))
                    {
                        nwstEditingData.Ipv6.Ivms = true;
                    }
                    else
                    {
                        nwstEditingData.Ipv6.Ivms = false;
                    }
                   
                    NotifyPropertyChanged(nameof(SelectedIPv6AutoOrManualChoice));
                }
            }
        }

        private string _inputIpv6V6adText;
        private void InitIpv6AdrInput()
        {
            // V6ad is kept as text, so it is shown as stored, with no conversion.
            if (nwstEditingData.Ipv6.V6ad != null)
            {
                InputIpv6V6adText = nwstEditingData.Ipv6.V6ad;
            };
        }
        public string InputIpv6V6adText
        {
            get { return _inputIpv6V6adText; }
            set
            {
                if (value != null)
                {
                    _inputIpv6V6adText = value;
                    NotifyPropertyChanged(nameof(InputIpv6V6adText));
                }
            }
        }
        bool isValidIpv6V6ad;
        public void CheckAndSetIpv6Adr()
        {
            // CheckIPv6Str only judges the text. On success the same string is stored unchanged in
            // V6ad; on failure V6ad keeps its old value.
            if (NetworkCommonUtil.CheckIPv6Str(_inputIpv6V6adText))
            {
                isValidIpv6V6ad = true;
                nwstEditingData.Ipv6.V6ad = _inputIpv6V6adText;
            }
            else
            {
                isValidIpv6V6ad = false;
            }
            NotifyPropertyChanged(nameof(Ipv6V6adInvalidMessage));
        }
        public string Ipv6V6adInvalidMessage
        {
            get
            {
                if (isValidIpv6V6ad)
                {
                    return "";
                }
                else
                {
                    return ENST.Resources.COMMON_Msg_Invalid_Input;
                }

            }
        }

        private string _inputIpv6V6pfText;
        private void InitIpv6PrefixInput()
        {

            // Unlike the other fields, the prefix is always filled, since V6pf is a number; a
            // stored 64 shows as "64".
            InputIpv6V6pfText = nwstEditingData.Ipv6.V6pf.ToString();


        }
        public string InputIpv6V6pfText
        {
            get { return _inputIpv6V6pfText; }
            set
            {
                if (value != null)
                {
                    _inputIpv6V6pfText = value;
                    NotifyPropertyChanged(nameof(InputIpv6V6pfText));
                }
            }
        }
        bool isValidIpv6V6pf;
        public void CheckAndSetIpv6pf()
        {
            // The converter returns -1 for text it rejects. Any other result, for example 64, is
            // cast to uint and stored in V6pf.
            int value = NetworkCommonUtil.ConvertIPv6NetworkPrefixLength(_inputIpv6V6pfText);
            if (value != -1)
            {
                isValidIpv6V6pf = true;
                nwstEditingData.Ipv6.V6pf = (uint)value;
            }
            else
            {
                isValidIpv6V6pf = false;
            }
            NotifyPropertyChanged(nameof(Ipv6V6pfInvalidMessage));
        }
        public string Ipv6V6pfInvalidMessage
        {
            get
            {
                if (isValidIpv6V6pf)
                {
                    return "";
                }
                else
                {
                    return ENST.Resources.COMMON_Msg_Invalid_Input;
                }

            }
        }

        private string _inputIpv6V6gwText;
        private void InitIpv6GwadInput()
        {
            if (nwstEditingData.Ipv6.V6gw != null)
            {
                InputIpv6V6gwText = nwstEditingData.Ipv6.V6gw;
            };
        }
        public string InputIpv6V6gwText
        {
            get { return _inputIpv6V6gwText; }
            set
            {
                if (value != null)
                {
                    _inputIpv6V6gwText = value;
                    NotifyPropertyChanged(nameof(InputIpv6V6gwText));
                }
            }
        }
        bool isValidIpv6V6gw;
        /// <summary>
        /// Same check as the IPv6 address. An empty gateway gets no special case here, unlike the
        /// IPv4 gateway.
        /// </summary>
        public void CheckAndSetIpv6gw()
        {
            if (NetworkCommonUtil.CheckIPv6Str(_inputIpv6V6gwText))
            {
                isValidIpv6V6gw = true;
                nwstEditingData.Ipv6.V6gw = _inputIpv6V6gwText;
            }
            else
            {
                isValidIpv6V6gw = false;
            }
            NotifyPropertyChanged(nameof(Ipv6V6gwInvalidMessage));
        }
        public string Ipv6V6gwInvalidMessage
        {
            get
            {
                if (isValidIpv6V6gw)
                {
                    return "";
                }
                else
                {
                    return ENST.Resources.COMMON_Msg_Invalid_Input;
                }

            }
        }
        #endregion
        #region ipv6 DNS取得設定
        /// <summary>
        /// IP v6 DNS取得選択用入力
        /// </summary>
        public void InitIpv6DnsSetting()
        {
            // In manual IPv6 mode, the DHCP-auto DNS option is left out. In auto mode, it is
            // listed first. The stored choice is read first, as for IPv4.
            NETWORK_DNS_SETTING_N dnss = nwstEditingData.Ipv6._6dss;
            // Manual mode is detected by comparing the picker name with the manual resource
            // string, the same test CheckData uses.
            if (this.SelectedIPv6AutoOrManualChoice.Name.Equals(ENST.Resources.COMMON_Picker_Choise_Manual))//手動の場合
            {
                //手動回線は自動取得項目を非表示
                InitIpv6DnsPicker(false);
            }
            else
            {
                InitIpv6DnsPicker(true);
            }


            bool isSelected = false;
            if (nwstEditingData != null)
            {
                foreach (NetworkDnsSetting item in this.IPv6DNSChoiceList)
                {
                    if (item.Value == dnss)
                    {
                        this.SelectedIPv6DNSChoice = item;
                        isSelected = true;
                    }
                }
            }
            // As for IPv4, index 0 is AUTO in auto mode and MANUAL in manual mode, and the setter
            // writes that choice into _6dss.
            if (!isSelected)
            {
                this.SelectedIPv6DNSChoice = IPv6DNSChoiceList[0];
            }
        }

        /// <summary>
        /// Mirrors the IPv4 builder with the same item order, so index 0 follows the same rule.
        /// </summary>
        private void InitIpv6DnsPicker(bool isAutoEnable)
        {
            IPv6DNSChoiceList.Clear();
            IPv6DNSChoiceList = new List<NetworkDnsSetting>();
            if (isAutoEnable)
            {
                IPv6DNSChoiceList.Add(new NetworkDnsSetting(NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_AUTO));//3 自動取得選択

            }
            IPv6DNSChoiceList.Add(new NetworkDnsSetting(NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_MANUAL));//2手動で設定
            IPv6DNSChoiceList.Add(new NetworkDnsSetting(NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_NO_USE));//1使用しない
            NotifyPropertyChanged(nameof(IPv6DNSChoiceList));
        }
        /// <summary>
        /// IP v6 DNS取得選択用候補
        /// </summary>
        public List<NetworkDnsSetting> IPv6DNSChoiceList { get; private set; }

        private NetworkDnsSetting _selectedIPv6DNSChoice;
        /// <summary>
        /// IP v6 DNS取得選択用 選択項目
        /// </summary>
        public NetworkDnsSetting SelectedIPv6DNSChoice
        {
            get
            {
                return _selectedIPv6DNSChoice;
            }
            set
            {
                if (value != null && value != _selectedIPv6DNSChoice)
                {
                    _selectedIPv6DNSChoice = value;
                    // Stores into _6dss immediately, so the fallback in InitIpv6DnsSetting also
                    // overwrites a stored choice that is not offered.
                    nwstEditingData.Ipv6._6dss = value.Value;
                    NotifyPropertyChanged(nameof(SelectedIPv6DNSChoice));
                }
            }
        }

        private string _inputIpv6V6pdText;
        private void InitIpv6PdnsInput()
        {
            if (nwstEditingData.Ipv6.V6pd != null)
            {
                InputIpv6V6pdText = nwstEditingData.Ipv6.V6pd;
            };
        }

        public string InputIpv6V6pdText
        {
            get { return _inputIpv6V6pdText; }
            set
            {
                if (value != null)
                {
                    _inputIpv6V6pdText = value;
                    NotifyPropertyChanged(nameof(InputIpv6V6pdText));
                }
            }
        }
        bool isValidIpv6V6pd;
        /// <summary>
        /// Checks the primary DNS text with the same IPv6 test and stores it in V6pd only when it
        /// is accepted.
        /// </summary>
        public void CheckAndSetIpv6dns()
        {
            if (NetworkCommonUtil.CheckIPv6Str(_inputIpv6V6pdText))
            {
                isValidIpv6V6pd = true;
                nwstEditingData.Ipv6.V6pd = _inputIpv6V6pdText;
            }
            else
            {
                isValidIpv6V6pd = false;
            }
            NotifyPropertyChanged(nameof(Ipv6V6pdInvalidMessage));
        }
        public string Ipv6V6pdInvalidMessage
        {
            get
            {
                if (isValidIpv6V6pd)
                {
                    return "";
                }
                else
                {
                    return ENST.Resources.COMMON_Msg_Invalid_Input;
                }

            }
        }

        #endregion

        /// <summary>
        /// No check runs here; validation happens only in CheckData.
        /// </summary>
        public void OnSave()
        {
            DataManager.Instance.EditingNwst = nwstEditingData;
        }
        public void OnCancel()
        {
        }
        /// <summary>
        /// Runs every IPv4 check, and the IPv6 checks only when IPv6 is on, before deciding. Each
        /// check writes accepted values into nwstEditingData and updates its message, even if the
        /// method then returns false. Fields the current modes do not use can fail their check
        /// without changing the result.
        /// </summary>
        public bool CheckData()
        {
            CheckAndSetIpv4Adr();
            CheckAndSetIpv4Sbnm();
            CheckAndSetIpv4Gwad();
            CheckAndSetIpv4Pdns();
            // With IPv6 off, the IPv6 flags are neither refreshed nor consulted.
            if (this.SelectedIPv6UseChoice.Value)
            {
                CheckAndSetIpv6Adr();
                CheckAndSetIpv6pf();
                CheckAndSetIpv6gw();
                CheckAndSetIpv6dns();
            }


            // Address, mask and gateway block the result only with a manual address (MANUAL or
            // DHCP_SERVER_MANUAL), the modes that show them. Otherwise their flags are not consulted.
            if (this.SelectedIPv4AutoOrManualChoice.Value == NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_MANUAL|| this.SelectedIPv4AutoOrManualChoice.Value == NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_DHCP_SERVER_MANUAL)
            {
                if (!isValidIpv4Adr || !isValidIpv4Sbnm || !isValidIpv4Gwad)
                {
                    return false;
                }
            }
            // The primary DNS counts only when DNS is set manually. With AUTO or NO_USE, a
            // rejected entry does not fail the result.
            if (this.SelectedIPv4DNSChoice.Value == NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_MANUAL)
            {
                if (!isValidIpv4Pdns)
                {
                    return false;
                }

            }


            // Address, prefix and gateway count only in manual mode, and the primary DNS only when
            // IPv6 DNS is manual. Example: IPv6 on, auto mode, DNS NO_USE and bad address text
            // still returns true.
            if (this.SelectedIPv6UseChoice.Value)
            {
                if (SelectedIPv6AutoOrManualChoice.Name.Equals(ENST.Resources.COMMON_Picker_Choise_Manual))
                {
                    if (!isValidIpv6V6ad || !isValidIpv6V6pf || !isValidIpv6V6gw)
                    {
                        return false;
                    }
                }

                if (this.SelectedIPv6DNSChoice.Value == NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_MANUAL)
                {
                    if (!isValidIpv6V6pd)
                    {
                        return false;
                    }

                }
            }

            






            // Reached only when every field that the current modes require passed its check.
            return true;
        }
    }
}
