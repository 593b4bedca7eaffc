/*
 * View model for editing one network setting item. Construction takes the data store's selected
 * item, puts it into DataManager.Instance.EditingNwst and holds it as EditingItem, then fills the
 * name entry, the connection-method choices and the interface choices. The choice lists depend on
 * PageManager.Instance.IsNwstSettingNew: a new item is offered several options, while an existing
 * one is limited to its stored value. The selection setters and the TCP/IP preset methods write
 * straight into EditingItem. The typed name reaches EditingItem only through CheckAndSetNwstName,
 * which CheckData calls, so CheckData has to run before Save for the name to be stored.
 */
using DotnetEdsNIFParse;
using static DotnetEdsNIFParse.NIFParseWrap;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ENST.NetworkSettingWizard;
namespace ENST.NwstSetting
{
    internal class NwstSettingViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached. Property names are passed as literal strings,
        /// so renaming a bound property means changing every matching string.
        /// </summary>
        protected void NotifyPropertyChanged(string inName)
        {
            var propertyChangedEventArgs = new PropertyChangedEventArgs(inName);
            if (PropertyChanged != null)
                PropertyChanged(this, propertyChangedEventArgs);
        }

        //local copy used for data store access.
        private IDataStore<NwstBox> nwstBoxDataStore = DataManager.Instance.NwstBoxDataStore;
        /// <summary>
        /// Stays null when the data store has no selected item; the setters and preset methods then
        /// skip their work.
        /// </summary>
        public NwstBox EditingItem { get; private set; }

        /// <summary>
        /// The list has to exist before Initialize runs, because InitializeConnectMethodList adds
        /// to it; the property has only a getter, so it can be assigned only here.
        /// </summary>
        public NwstSettingViewModel()
        {
            WirelessConnectMethodChoiceList = new List<NetworkWirelessConnection>();
            Initialize();

        }

        private void Initialize()
        {
            if (nwstBoxDataStore.SelectedData != null)
            {
                // EditingItem is read back from DataManager.Instance.EditingNwst, so both refer to
                // what was just stored there.
                DataManager.Instance.EditingNwst = nwstBoxDataStore.SelectedData;
                EditingItem = DataManager.Instance.EditingNwst;
            }
            // These steps run after EditingItem is set because each of them reads it.
            InitializeEntry();
            InitializeErrMsg();
            InitializeConnectMethodList();
            InitializeNetworkInterfaceList();
        }

        void InitializeEntry()
        {
            // Yields null when EditingItem is null; the setter ignores null, so the entry keeps
            // its initial empty string.
            InputNwstName = EditingItem?.Nmme;
        }
        void InitializeErrMsg()
        {
            // Overrides the field's false default, so no error message shows before the first
            // CheckAndSetNwstName call.
            isValidNwstName = true;
        }
        void InitializeConnectMethodList()
        {
            // A new item is offered two connection methods; an existing item is offered only the
            // method it already stores, so the method cannot be changed there.
            if (PageManager.Instance.IsNwstSettingNew)
            {
                WirelessConnectMethodChoiceList.Add(new NetworkWirelessConnection(NIFParseWrap.NETWORK_WIRELESS_CONNECTION_N.NETWORK_WIRELESS_CONNECTION_INFRASTRUCTURE));
                WirelessConnectMethodChoiceList.Add(new NetworkWirelessConnection(NIFParseWrap.NETWORK_WIRELESS_CONNECTION_N.NETWORK_WIRELESS_CONNECTION_MICRO_AP_MANUAL));
            }
            else
            {
                // The null-conditional chain makes this null when EditingItem or Wset is null.
                if (EditingItem?.Wset?.Ctyp != null)
                {
                    WirelessConnectMethodChoiceList.Add(new NetworkWirelessConnection(EditingItem.Wset.Ctyp));
                }
                else
                {
                    
                    // On this path the list stays empty, so no method gets selected below.
                    Console.WriteLine("Error @InitializeConnectMethodList");
                }
            }

            // The last entry equal to the stored type wins; with no match the first choice, if
            // any, is taken.
            var bMatch = false;
            foreach (NetworkWirelessConnection wirelessConnectionMethod in WirelessConnectMethodChoiceList)
            {
                if (wirelessConnectionMethod.Value == EditingItem?.Wset?.Ctyp)
                {
                    // The setter also writes EditingItem.Wset.Ctyp, so a match writes back the
                    // same stored value; the setter does nothing while EditingItem is null.
                    SelectedWirelessConnectMethodChoice = wirelessConnectionMethod;
                    bMatch = true;
                }
            }
            // The fallback overwrites the stored Ctyp. For example, a new item whose Ctyp is
            // neither listed value gets the infrastructure entry as both its selection and its
            // Ctyp.
            if (!bMatch && WirelessConnectMethodChoiceList.Count > 0)
                SelectedWirelessConnectMethodChoice = WirelessConnectMethodChoiceList[0];
        }

        private void InitializeNetworkInterfaceList()
        {
            // The list is rebuilt first. Unlike the connection-method loop, the first interface
            // equal to Nmtd wins. With no match, entry 0 is selected, and the setter writes it
            // into EditingItem.Nmtd.
            UpdateNetworkInterfaceList();
            NetworkInterface matchedInterface = null;
            if (EditingItem != null)
            {
                foreach (var v in networkInterfaceList)
                {
                    if (v.Value == EditingItem.Nmtd)
                    {
                        matchedInterface = v;
                        break;
                    }
                }
                if (matchedInterface == null)
                    matchedInterface = networkInterfaceList[0];
                SelectedIF = matchedInterface;
            }
        }

        private void UpdateNetworkInterfaceList()
        {
            if (PageManager.Instance.IsNwstSettingNew)
            {
                // The loop keeps the last ActsBox entry whose Mode is not USB storage. With no
                // such entry, the Mode of a fresh ActsBox decides the case. For example, entries
                // [SERVER_DOWNLOAD, USB_STORAGE] select SERVER_DOWNLOAD, which yields Ethernet and
                // bonding.
                if (DataManager.Instance.SettingDataStore.SelectedData.isNotFtpData)
                {
                    ActsBox targetActsBox = new ActsBox();
                    foreach (var item in DataManager.Instance.EditingNset.ActsBox)
                    {
                        if (item.Mode != NIFParseWrap.NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_USB_STORAGE)
                        {
                            targetActsBox = item;
                        }
                    }
                    // Camera AP offers all three interfaces, server download offers Ethernet and
                    // the bonded pair, and infrastructure offers wireless only. Any other mode
                    // (FTP among them) offers all three, as a setting without such sites does.
                    switch (targetActsBox.Mode)
                    {
                        case NIFParseWrap.NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_CAMERA_AP:
                            networkInterfaceList = new List<NetworkInterface>();
                            networkInterfaceList.Add(new NetworkInterface(NIFParseWrap.NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_ETHER));
                            networkInterfaceList.Add(new NetworkInterface(NIFParseWrap.NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_BUILT_IN_WIRELESS));
                            networkInterfaceList.Add(new NetworkInterface(NIFParseWrap.NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_ETHER_WIRELESS_BONDING));
                            break;
                        case NIFParseWrap.NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_SERVER_DOWNLOAD:
                            networkInterfaceList = new List<NetworkInterface>();
                            networkInterfaceList.Add(new NetworkInterface(NIFParseWrap.NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_ETHER));
                            networkInterfaceList.Add(new NetworkInterface(NIFParseWrap.NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_ETHER_WIRELESS_BONDING));
                            break;
                        case NIFParseWrap.NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_INFRASTRUCTURE:
                            networkInterfaceList = new List<NetworkInterface>();
                            networkInterfaceList.Add(new NetworkInterface(NIFParseWrap.NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_BUILT_IN_WIRELESS));
                            break;
                        default:
                            networkInterfaceList = new List<NetworkInterface>();
                            networkInterfaceList.Add(new NetworkInterface(NIFParseWrap.NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_ETHER));
                            networkInterfaceList.Add(new NetworkInterface(NIFParseWrap.NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_BUILT_IN_WIRELESS));
                            networkInterfaceList.Add(new NetworkInterface(NIFParseWrap.NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_ETHER_WIRELESS_BONDING));
                            break;
                    }
                }
                else
                {
                    // When isNotFtpData is false, all three interfaces are offered.
                    networkInterfaceList = new List<NetworkInterface>();
                    networkInterfaceList.Add(new NetworkInterface(NIFParseWrap.NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_ETHER));
                    networkInterfaceList.Add(new NetworkInterface(NIFParseWrap.NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_BUILT_IN_WIRELESS));
                    networkInterfaceList.Add(new NetworkInterface(NIFParseWrap.NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_ETHER_WIRELESS_BONDING));
                }
            }
            else
            {
                // An existing item is offered only the interface it stores; if EditingItem is
                // null, the list stays empty.
                networkInterfaceList = new List<NetworkInterface>();
                if (EditingItem?.Nmtd != null)
                {
                    networkInterfaceList.Add(new NetworkInterface(EditingItem.Nmtd));
                }
                else
                {
                    Console.WriteLine("Error @UpdateNetworkInterfaceList");
                }
            }
        }

        public void ReleaseSecondary()
        {
            
        }

        /// <summary>
        /// Only values already written into EditingItem are saved; the typed name reaches it
        /// through CheckData.
        /// </summary>
        public void Save()
        {
            nwstBoxDataStore.Save(EditingItem);
        }

        public void Cancel()
        {   
            // Changes made through the selection setters and presets are already in EditingItem;
            // this only calls the data store's Cancel.
            nwstBoxDataStore.Cancel();
        }

        /// <summary>
        /// The name check always runs, so the error text refreshes, but a missing wireless setting
        /// takes precedence. If both fail, the result is WIRELESS_SETTING_NOT_SET.
        /// </summary>
        public ENSTError CheckData()
        {
            ENSTError error = new ENSTError(ENSTError.ERROR_CODE.ENST_ERROR_OK);

            CheckAndSetNwstName();

            if (isWirelessSettingNotSet)
            {
                error.ErrorCode = ENSTError.ERROR_CODE.ENST_ERROR_WIRELESS_SETTING_NOT_SET;
            }
            else if (!isValidNwstName)
            {
                error.ErrorCode = ENSTError.ERROR_CODE.ENST_ERROR_COMMON_PARAMETER_CHECK_NG;
            }

            return error;
        }
        public void OnChangeWirelessMethod()
        {
            // Raising "EditingItem" makes bindings on the whole item read their values again.
            NotifyPropertyChanged("EditingItem");
        }

        //WirlessSetting
        bool isWirelessSettingNotSet = false;

        /// <summary>
        /// The flag keeps its value until it is set again; CheckData only reads it.
        /// </summary>
        public void SetWirelessSettingFlag(bool isNotSet)
        {
            isWirelessSettingNotSet = isNotSet;
        }

        //NetworkInterface
        private List<NetworkInterface> networkInterfaceList;
        /// <summary>
        /// Returns the current list instance. UpdateNetworkInterfaceList replaces it with a new
        /// list without raising a notification for NetworkIF.
        /// </summary>
        public List<NetworkInterface> NetworkIF
        {
            get
            {
                return networkInterfaceList;
            }
        }

        private NetworkInterface? _SelectedIF;
        public NetworkInterface? SelectedIF
        {
            get
            {
                return _SelectedIF;
            }

            set
            {
                // Null values are ignored, as is any value while EditingItem is null. A repeated
                // selection still writes Nmtd and notifies.
                if (value != null && EditingItem != null)
                {
                    _SelectedIF = value;
                    EditingItem.Nmtd = value.Value;
                    NotifyPropertyChanged("SelectedIF");
                }
            }
        }

        //WirelessConnectMethod
        public List<NetworkWirelessConnection> WirelessConnectMethodChoiceList { get; }

        private NetworkWirelessConnection? _selectedWirelessConnectMethodChoice;
        public NetworkWirelessConnection? SelectedWirelessConnectMethodChoice
        {
            get
            {
                return _selectedWirelessConnectMethodChoice;
            }
            set
            {
                // Repeating the current selection is ignored, so no Ctyp write and no notification
                // happen.
                if (value != null && value != _selectedWirelessConnectMethodChoice && EditingItem != null)
                {
                    _selectedWirelessConnectMethodChoice = value;
                    EditingItem.Wset.Ctyp = value.Value;
                    NotifyPropertyChanged("SelectedWirelessConnectMethodChoice");
                }

            }

        }

        /// <summary>
        /// Takes up an EditingNwst that was changed elsewhere. The choice lists, the selections and
        /// InputNwstName are not rebuilt.
        /// </summary>
        public void ReloadItem()
        {
            EditingItem = DataManager.Instance.EditingNwst;
            NotifyPropertyChanged("EditingItem");
        }
        public void UpdateEditingData()
        {
            // Counterpart of ReloadItem: it hands the current EditingItem back to DataManager.
            DataManager.Instance.EditingNwst = EditingItem;
        }

        public void SetTCPIPSettingForCameraAP()
        {

            if (EditingItem == null)
                return;
            if (EditingItem.Wset == null)
                return;

            if (EditingItem.Wset.Ctyp == NIFParseWrap.NETWORK_WIRELESS_CONNECTION_N.NETWORK_WIRELESS_CONNECTION_MICRO_AP_MANUAL)
            {
                EditingItem.V6us = false;

                EditingItem.Ipv4.Ipat = NIFParseWrap.NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_MANUAL;
                EditingItem.Ipv4.Ipad = NetworkCommonUtil.ConvertIPv4StrToByte("192.168.1.2");
                EditingItem.Ipv4.Sbnm = NetworkCommonUtil.ConvertIPv4StrToByte("255.255.255.0");
                EditingItem.Ipv4.Gwad = NetworkCommonUtil.ConvertIPv4StrToByte("0.0.0.0");
                EditingItem.Ipv4.Pdns = NetworkCommonUtil.ConvertIPv4StrToByte("0.0.0.0");
                EditingItem.Ipv4.Dnss = NIFParseWrap.NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_NO_USE;

                EditingItem.Ipv6.Ivms = false;
                EditingItem.Ipv6.V6ad = "";
                EditingItem.Ipv6.V6pf = 64;
                EditingItem.Ipv6.V6gw = "";
                EditingItem.Ipv6.V6pd = "";
                EditingItem.Ipv6._6dss = NIFParseWrap.NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_NO_USE;

            }
            else
            {
                EditingItem.V6us = false;

                EditingItem.Ipv4.Ipat = NIFParseWrap.NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_MANUAL;
                EditingItem.Ipv4.Ipad = NetworkCommonUtil.ConvertIPv4StrToByte("192.168.1.2");
                EditingItem.Ipv4.Sbnm = NetworkCommonUtil.ConvertIPv4StrToByte("255.255.255.0");
                EditingItem.Ipv4.Gwad = NetworkCommonUtil.ConvertIPv4StrToByte("0.0.0.0");
                EditingItem.Ipv4.Pdns = NetworkCommonUtil.ConvertIPv4StrToByte("0.0.0.0");
                EditingItem.Ipv4.Dnss = NIFParseWrap.NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_NO_USE;

                EditingItem.Ipv6.Ivms = false;
                EditingItem.Ipv6.V6ad = "";
                EditingItem.Ipv6.V6pf = 64;
                EditingItem.Ipv6.V6gw = "";
                EditingItem.Ipv6.V6pd = "";
                EditingItem.Ipv6._6dss = NIFParseWrap.NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_NO_USE;
            }
            NotifyPropertyChanged("EditingItem");
        }

        /// <summary>
        /// Sets Ipat to DHCP client but still fills the address fields. It changes values only when
        /// Ctyp is infrastructure, and it notifies either way.
        /// </summary>
        public void SetTCPIPSettingForInfraAP()
        {

            if (EditingItem == null)
                return;
            if (EditingItem.Wset == null)
                return;
            if (EditingItem.Wset.Ctyp == NIFParseWrap.NETWORK_WIRELESS_CONNECTION_N.NETWORK_WIRELESS_CONNECTION_INFRASTRUCTURE)
            {
                EditingItem.V6us = false;

                EditingItem.Ipv4.Ipat = NIFParseWrap.NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_DHCP_CLIENT;
                EditingItem.Ipv4.Ipad = NetworkCommonUtil.ConvertIPv4StrToByte("192.168.1.2");
                EditingItem.Ipv4.Sbnm = NetworkCommonUtil.ConvertIPv4StrToByte("255.255.255.0");
                EditingItem.Ipv4.Gwad = NetworkCommonUtil.ConvertIPv4StrToByte("0.0.0.0");
                EditingItem.Ipv4.Pdns = NetworkCommonUtil.ConvertIPv4StrToByte("0.0.0.0");
                EditingItem.Ipv4.Dnss = NIFParseWrap.NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_NO_USE;

                EditingItem.Ipv6.Ivms = false;
                EditingItem.Ipv6.V6ad = "";
                EditingItem.Ipv6.V6pf = 64;
                EditingItem.Ipv6.V6gw = "";
                EditingItem.Ipv6.V6pd = "";
                EditingItem.Ipv6._6dss = NIFParseWrap.NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_NO_USE;
            }
            NotifyPropertyChanged("EditingItem");
        }

        /// <summary>
        /// Keyed on Nmtd rather than Ctyp, so Wset is not needed here. It writes the same DHCP
        /// values as the infrastructure preset.
        /// </summary>
        public void SetTCPIPSettingForEther()
        {
            if (EditingItem == null)
                return;
            if (EditingItem.Nmtd == NIFParseWrap.NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_ETHER)
            {
                EditingItem.V6us = false;

                EditingItem.Ipv4.Ipat = NIFParseWrap.NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_DHCP_CLIENT;
                EditingItem.Ipv4.Ipad = NetworkCommonUtil.ConvertIPv4StrToByte("192.168.1.2");
                EditingItem.Ipv4.Sbnm = NetworkCommonUtil.ConvertIPv4StrToByte("255.255.255.0");
                EditingItem.Ipv4.Gwad = NetworkCommonUtil.ConvertIPv4StrToByte("0.0.0.0");
                EditingItem.Ipv4.Pdns = NetworkCommonUtil.ConvertIPv4StrToByte("0.0.0.0");
                EditingItem.Ipv4.Dnss = NIFParseWrap.NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_NO_USE;

                EditingItem.Ipv6.Ivms = false;
                EditingItem.Ipv6.V6ad = "";
                EditingItem.Ipv6.V6pf = 64;
                EditingItem.Ipv6.V6gw = "";
                EditingItem.Ipv6.V6pd = "";
                EditingItem.Ipv6._6dss = NIFParseWrap.NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_NO_USE;
            }
            NotifyPropertyChanged("EditingItem");
        }

        // When change from ChoiceItems to WirelessSetting(Setting screen),  WirelessSetting reset.
        // Because Password is needed to re-input.
        public void ResetWirelessSetting()
        {
            if (EditingItem == null || EditingItem.Wset == null)
                return;
            // With no Wnab, nothing is cleared.
            if (EditingItem.Wset.Wnab != null)
                EditingItem.Wset.Wnab.Ekey = "";
        }

        public string? InputNwstName
        {
            get
            {
                return _inputNwstName;
            }
            // Null is ignored. The text is neither checked nor written into EditingItem here.
            set
            {
                if (value != null)
                {
                    _inputNwstName = value;
                    NotifyPropertyChanged("InputNwstName");
                }
            }
        }
        private string? _inputNwstName = "";

        private bool isValidNwstName = false;

        /// <summary>
        /// Only a name that passes CheckAsciiNormalStrNoSpace is written to Nmme. While EditingItem
        /// is null, the name counts as invalid however it reads, and a rejected name leaves the old
        /// Nmme in place.
        /// </summary>
        public void CheckAndSetNwstName()
        {
            if (NetworkCommonUtil.CheckAsciiNormalStrNoSpace(_inputNwstName) && EditingItem != null)
            {
                isValidNwstName = true;
                EditingItem.Nmme = _inputNwstName;
            }
            else
            {
                isValidNwstName = false;
            }
            // NwstNameErrMsg is computed, so it has to be announced here for a bound label to read
            // it again.
            NotifyPropertyChanged("NwstNameErrMsg");
        }

        /// <summary>
        /// Empty while the last check passed (or before any check); otherwise the shared
        /// invalid-input text from Resources.
        /// </summary>
        public string NwstNameErrMsg
        {
            get
            {
                if (isValidNwstName)
                {
                    return "";
                }
                return Resources.COMMON_Msg_Invalid_Input;
            }
        }

    }
}
