using System.ComponentModel;
using static DotnetEdsNIFParse.NIFParseWrap;

namespace ENST.WirelessLANSetting
{
    /// <summary>
    /// Edit state for the wireless LAN settings screen. It works on a copy of
    /// DataManager.Instance.EditingNwst: every picker selection and every accepted entry is written
    /// into EditingItem at once, and OnSave hands the copy back.
    /// </summary>
    class WirelessLanSettingViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string inName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(inName));
        }

        public NwstBox EditingItem { get; private set; }

        /// <summary>
        /// A key loaded with the profile belongs to the choices it was set for, so the first change
        /// of any other setting drops it (once EnableInheritedPasswordInvalidation has run).
        /// </summary>
        private bool hasInheritedKey;
        private bool isKeyInvalidationEnabled;

        public WirelessLanSettingViewModel()
        {
            EditingItem = new NwstBox(DataManager.Instance.EditingNwst);
            WsetBox wset = EditingItem.Wset;
            _inputSSIDText = wset.SSID;
            _inputKeyText = wset.Wnab.Ekey;
            hasInheritedKey = _inputKeyText != "";

            // The transmitter (WFT) offers more channels than the built-in wireless LAN.
            bool isWft = EditingItem.Nmtd == NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_WFT_WIRELESS;
            WirelessChannelChoiceList = NetworkCommonUtil.ChannelStringList(isWft).Select(ch => new NetworkWirelessChannel(ch, isWft)).ToList();
            SelectedWirelessChannelChoice = WirelessChannelChoiceList.FirstOrDefault(ch => ch.Value == wset.Nwch.ToString()) ?? WirelessChannelChoiceList[0];

            // The authentications the view has forms for; a stored one outside them falls back to
            // the first.
            WirelessAuthenticationChoiceList = new List<NetworkAuthentication>
            {
                new NetworkAuthentication(NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_OPEN),
                new NetworkAuthentication(NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_SHARED),
                new NetworkAuthentication(NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_WPA_WPA2_PSK),
                new NetworkAuthentication(NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_WPA_WPA2_EAP),
            };
            SelectedWirelessAuthenticationChoice = WirelessAuthenticationChoiceList.FirstOrDefault(a => a.Value == wset.Wnau) ?? WirelessAuthenticationChoiceList[0];

            WirelessKeyIndexChoiceList = NetworkCommonUtil.KeyIndexList().Select(i => new NetworkWirelessKeyIndex(i)).ToList();
            SelectedWirelessKeyIndexChoice = WirelessKeyIndexChoiceList.FirstOrDefault(k => k.Value == wset.Wnab.Ewki) ?? WirelessKeyIndexChoiceList[0];

            SetEncryption();
        }

        /// <summary>
        /// Until this is called no change drops the loaded key, so values pushed in while the view
        /// is built do not count as edits.
        /// </summary>
        public void EnableInheritedPasswordInvalidation()
        {
            isKeyInvalidationEnabled = true;
        }

        private void InvalidateInheritedKey()
        {
            if (!isKeyInvalidationEnabled || !hasInheritedKey)
            {
                return;
            }
            hasInheritedKey = false;
            _inputKeyText = "";
            EditingItem.Wset.Wnab.Ekey = "";
            NotifyPropertyChanged(nameof(InputKeyText));
        }

        /// <summary>
        /// No channel of NetworkCommonUtil.ChannelStringList is on the 6 GHz band, so this stays
        /// false.
        /// </summary>
        public bool is6GHz => false;

        public List<NetworkWirelessChannel> WirelessChannelChoiceList { get; }

        private NetworkWirelessChannel _selectedWirelessChannelChoice;
        public NetworkWirelessChannel SelectedWirelessChannelChoice
        {
            get => _selectedWirelessChannelChoice;
            set
            {
                if (value != null && value != _selectedWirelessChannelChoice)
                {
                    InvalidateInheritedKey();
                    _selectedWirelessChannelChoice = value;
                    EditingItem.Wset.Nwch = uint.Parse(value.Value);
                    NotifyPropertyChanged(nameof(SelectedWirelessChannelChoice));
                }
            }
        }

        public List<NetworkAuthentication> WirelessAuthenticationChoiceList { get; }

        private NetworkAuthentication _selectedWirelessAuthenticationChoice;
        public NetworkAuthentication SelectedWirelessAuthenticationChoice
        {
            get => _selectedWirelessAuthenticationChoice;
            set
            {
                if (value != null && value != _selectedWirelessAuthenticationChoice)
                {
                    InvalidateInheritedKey();
                    _selectedWirelessAuthenticationChoice = value;
                    EditingItem.Wset.Wnau = value.Value;
                    NotifyPropertyChanged(nameof(SelectedWirelessAuthenticationChoice));
                }
            }
        }

        public List<NetworkEncryption> WirelessEncryptionChoiceList { get; private set; }

        private NetworkEncryption _selectedWirelessEncryptionChoice;
        public NetworkEncryption SelectedWirelessEncryptionChoice
        {
            get => _selectedWirelessEncryptionChoice;
            set
            {
                if (value != null && value != _selectedWirelessEncryptionChoice)
                {
                    InvalidateInheritedKey();
                    _selectedWirelessEncryptionChoice = value;
                    EditingItem.Wset.Wnab.Crtp = value.Value;
                    NotifyPropertyChanged(nameof(SelectedWirelessEncryptionChoice));
                }
            }
        }

        /// <summary>
        /// Builds the encryption choices for the connection type and authentication: the camera's
        /// own access point offers none or AES; infrastructure offers none or WEP with open
        /// authentication, WEP with a shared key and TKIP/AES otherwise. The stored encryption is
        /// kept when offered, else the first choice is taken.
        /// </summary>
        public void SetEncryption()
        {
            WsetBox wset = EditingItem.Wset;
            var list = new List<NetworkEncryption>();
            if (wset.Ctyp != NETWORK_WIRELESS_CONNECTION_N.NETWORK_WIRELESS_CONNECTION_INFRASTRUCTURE)
            {
                list.Add(new NetworkEncryption(NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_NONE));
                list.Add(new NetworkEncryption(NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_AES));
            }
            else if (wset.Wnau == NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_OPEN)
            {
                list.Add(new NetworkEncryption(NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_NONE));
                list.Add(new NetworkEncryption(NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_WEP));
            }
            else if (wset.Wnau == NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_SHARED)
            {
                list.Add(new NetworkEncryption(NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_WEP));
            }
            else
            {
                list.Add(new NetworkEncryption(NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_TKIP_AES_MIXED));
            }

            // Read before the list is replaced: a bound picker pushes an item of the new list into
            // SelectedWirelessEncryptionChoice as soon as it sees it.
            NETWORK_ENCRYPTION_N crtp = wset.Wnab.Crtp;
            WirelessEncryptionChoiceList = list;
            NotifyPropertyChanged(nameof(WirelessEncryptionChoiceList));
            SelectedWirelessEncryptionChoice = list.FirstOrDefault(e => e.Value == crtp) ?? list[0];
        }

        public List<NetworkWirelessKeyIndex> WirelessKeyIndexChoiceList { get; }

        private NetworkWirelessKeyIndex _selectedWirelessKeyIndexChoice;
        public NetworkWirelessKeyIndex SelectedWirelessKeyIndexChoice
        {
            get => _selectedWirelessKeyIndexChoice;
            set
            {
                if (value != null && value != _selectedWirelessKeyIndexChoice)
                {
                    InvalidateInheritedKey();
                    _selectedWirelessKeyIndexChoice = value;
                    EditingItem.Wset.Wnab.Ewki = (uint)value.Value;
                    NotifyPropertyChanged(nameof(SelectedWirelessKeyIndexChoice));
                }
            }
        }

        private string _inputSSIDText;
        public string InputSSIDText
        {
            get => _inputSSIDText;
            set
            {
                if (value != null)
                {
                    InvalidateInheritedKey();
                    _inputSSIDText = value;
                    NotifyPropertyChanged(nameof(InputSSIDText));
                }
            }
        }

        private bool isValidSSID = true;

        /// <summary>
        /// An SSID is 1 to 32 characters of printable ASCII. A rejected one leaves SSID unchanged.
        /// </summary>
        public void CheckAndSetSSID()
        {
            isValidSSID = NetworkCommonUtil.CheckAsciiNormalStr(_inputSSIDText) && _inputSSIDText.Length <= 32;
            if (isValidSSID)
            {
                EditingItem.Wset.SSID = _inputSSIDText;
            }
            NotifyPropertyChanged(nameof(SSIDInvalidMessage));
        }

        public string SSIDInvalidMessage => isValidSSID ? "" : ENST.Resources.COMMON_Msg_Invalid_Input;

        private string _inputKeyText;
        public string InputKeyText
        {
            get => _inputKeyText;
            set
            {
                if (value != null)
                {
                    _inputKeyText = value;
                    NotifyPropertyChanged(nameof(InputKeyText));
                }
            }
        }

        private bool isValidKey = true;

        /// <summary>
        /// The cipher whose key the view asks for: WEP with open authentication and WEP or with a
        /// shared key, TKIP/AES for WPA/WPA2 personal, AES on the camera's own access point set by
        /// hand (always on 6 GHz); NONE where no key is shown.
        /// </summary>
        private NETWORK_ENCRYPTION_N KeyCipher()
        {
            WsetBox wset = EditingItem.Wset;
            if (wset.Ctyp == NETWORK_WIRELESS_CONNECTION_N.NETWORK_WIRELESS_CONNECTION_INFRASTRUCTURE)
            {
                if (wset.Wnau == NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_SHARED
                    || (wset.Wnau == NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_OPEN && wset.Wnab.Crtp == NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_WEP))
                {
                    return NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_WEP;
                }
                if (wset.Wnau == NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_WPA_WPA2_PSK)
                {
                    return NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_TKIP_AES_MIXED;
                }
            }
            else if (wset.Ctyp == NETWORK_WIRELESS_CONNECTION_N.NETWORK_WIRELESS_CONNECTION_MICRO_AP_MANUAL
                && (is6GHz || wset.Wnab.Crtp == NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_AES))
            {
                return NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_AES;
            }
            return NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_NONE;
        }

        /// <summary>
        /// Checks the key by the cipher it is for and stores it with its format (text or hex, by
        /// length). Where no key is asked for, the stored key is cleared. A rejected key leaves the
        /// stored one unchanged.
        /// </summary>
        public void CheckAndSetPass()
        {
            WnabBox wnab = EditingItem.Wset.Wnab;
            string key = _inputKeyText ?? "";
            switch (KeyCipher())
            {
                case NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_WEP:
                    isValidKey = NetworkCommonUtil.CheckPasswordWEP(key);
                    break;
                case NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_TKIP_AES_MIXED:
                    isValidKey = NetworkCommonUtil.CheckPasswordTKIP_AES_Mixed(key);
                    break;
                case NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_AES:
                    isValidKey = NetworkCommonUtil.CheckPasswordAES(key);
                    break;
                default:
                    isValidKey = true;
                    key = "";
                    break;
            }
            if (isValidKey)
            {
                wnab.Ekey = key;
                if (key == "")
                {
                    wnab.Ekct = NETWORK_KEY_CHAR_TYPE_N.NETWORK_KEY_CHAR_TYPE_INVALID;
                }
                else if (KeyCipher() == NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_WEP)
                {
                    wnab.Ekct = key.Length switch
                    {
                        5 => NETWORK_KEY_CHAR_TYPE_N.NETWORK_KEY_CHAR_TYPE_ASCII_5,
                        13 => NETWORK_KEY_CHAR_TYPE_N.NETWORK_KEY_CHAR_TYPE_ASCII_13,
                        10 => NETWORK_KEY_CHAR_TYPE_N.NETWORK_KEY_CHAR_TYPE_HEX_10,
                        _ => NETWORK_KEY_CHAR_TYPE_N.NETWORK_KEY_CHAR_TYPE_HEX_26,
                    };
                }
                else
                {
                    wnab.Ekct = key.Length == NetworkCommonUtil.TKIP_AES_HEX_PASS_LENGTH_64 ? NETWORK_KEY_CHAR_TYPE_N.NETWORK_KEY_CHAR_TYPE_HEX_64 : NETWORK_KEY_CHAR_TYPE_N.NETWORK_KEY_CHAR_TYPE_ASCII_8_TO_63;
                }
            }
            NotifyPropertyChanged(nameof(PassKeyInvalidMessage));
        }

        public string PassKeyInvalidMessage => isValidKey ? "" : ENST.Resources.COMMON_Msg_Invalid_Input;

        /// <summary>
        /// Runs both checks so both messages refresh, and passes only when both pass.
        /// </summary>
        public bool CheckData()
        {
            CheckAndSetSSID();
            CheckAndSetPass();
            return isValidSSID && isValidKey;
        }

        public void OnSave()
        {
            DataManager.Instance.EditingNwst = EditingItem;
        }

        /// <summary>
        /// Nothing is written back, so EditingNwst keeps what it held when the page opened.
        /// </summary>
        public void OnCancel()
        {
        }
    }
}
