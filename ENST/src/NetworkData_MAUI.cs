/*
 * Turns network settings into display text. Most classes wrap one value from the NIFParseWrap
 * enumerations in Value and expose Name, which passes it to a static ModeString. ModeString maps
 * each known value to a localized Resources string and any other value to "unknown:" plus the enum
 * name. The channel and key-index classes instead check their input against allowed lists from
 * NetworkCommonUtil and fall back to 1 when it is not listed. NetworkKeyFormat offers only the
 * static mapping.
 */
using System;
using static DotnetEdsNIFParse.NIFParseWrap;
using System.Linq;

namespace ENST
{
    /// <summary>
    /// Name is worked out from Value on each read, so changing Value changes the label without any
    /// other update.
    /// </summary>
    public class NetworkDnsSetting
    {
        public string Name
        {
            get
            {
                return ModeString(Value);
            }
        }

        public NETWORK_DNS_SETTING_N Value
        {
            get;
            set;
        }

        public NetworkDnsSetting(NETWORK_DNS_SETTING_N inValue)
        {
            Value = inValue;
        }

        /// <summary>
        /// The INVALID mode maps to the common Invalid label instead of failing; only values
        /// outside the four cases reach the unknown text.
        /// </summary>
        public static string ModeString(NETWORK_DNS_SETTING_N inValue)
        {
            string retStr = null;
            switch (inValue)
            {
                case NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_INVALID:
                    retStr = Resources.COMMON_Picker_Choise_Invalid;
                    break;
                case NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_NO_USE:
                    retStr = Resources.COMMON_Picker_Choise_NoUse;
                    break;
                case NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_MANUAL:
                    retStr = Resources.COMMON_Picker_Choise_Manual;
                    break;
                case NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_AUTO:
                    retStr = Resources.COMMON_Picker_Choise_Auto;
                    break;
                default:
                    retStr = "unknown:" + inValue.ToString();
                    break;
            }
            return retStr;
        }
    }

    public class NetworkIpSetting
    {
        public string Name
        {
            get
            {
                return ModeString(Value);
            }
        }

        public NETWORK_IP_ADDRESSING_N Value
        {
            get;
            set;
        }

        public NetworkIpSetting(NETWORK_IP_ADDRESSING_N inValue)
        {
            Value = inValue;
        }


        /// <summary>
        /// Several modes share a label. AUTO_IP and DHCP_CLIENT both read as the TCP/IP Auto
        /// choice, the IPv6-unmatched auto mode adds a fixed suffix to that label, and IPv6 manual
        /// uses the common Manual label instead of the TCP/IP one.
        /// </summary>
        public static string ModeString(NETWORK_IP_ADDRESSING_N inValue)
        {
            string retStr = null;
            switch (inValue)
            {
                case NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_INVALID:
                    retStr = Resources.COMMON_Picker_Choise_Invalid;
                    break;
                case NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_AUTO_IP:
                    retStr = Resources.TCPIPSetting_Choise_Auto;
                    break;
                case NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_DHCP_CLIENT:
                    retStr = Resources.TCPIPSetting_Choise_Auto;
                    break;
                case NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_MANUAL:
                    retStr = Resources.TCPIPSetting_Choise_Manual;
                    break;
                case NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_AUTO_IP_UNMATCH_TCPIP_V6:
                    retStr = Resources.TCPIPSetting_Choise_Auto + "(NOT_AVAIRABLE)";
                    break;
                case NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_IPV6_MANUAL:
                    retStr = Resources.COMMON_Picker_Choise_Manual;
                    break;
                default:
                    retStr = "unknown:" + inValue.ToString();
                    break;
            }
            return retStr;
        }

    }

    /// <summary>
    /// Two-state wrapper with no unknown case: true shows the common Use label and false the No Use
    /// label.
    /// </summary>
    public class Ipv6UseSetting
    {
        public string Name
        {
            get
            {
                return ModeString(Value);
            }
        }

        public bool Value
        {
            get;
            set;
        }

        public Ipv6UseSetting(bool inValue)
        {
            Value = inValue;
        }

        public static string ModeString(bool inValue)
        {
            string retStr = null;
            if (inValue)
            {
                retStr = Resources.COMMON_Picker_Choise_Use;
            }
            else
            {
                retStr = Resources.COMMON_Picker_Choise_NoUse;
            }
            return retStr;
        }
    }


    public class NetworkAuthentication
    {
        public string Name
        {
            get
            {
                return ModeString(Value);
            }
        }

        public NETWORK_AUTHENTICATION_N Value
        {
            get;
            set;
        }

        public NetworkAuthentication(NETWORK_AUTHENTICATION_N inValue)
        {
            Value = inValue;
        }

        /// <summary>
        /// Each mode has its own label resource; the PSK and EAP modes use resources whose names
        /// list several WPA generations, e.g. WPA2_PSK uses the WPA2/WPA3 Personal resource.
        /// </summary>
        public static string ModeString(NETWORK_AUTHENTICATION_N inValue)
        {
            string retStr = null;
            switch (inValue)
            {
                case NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_INVALID:
                    retStr = Resources.COMMON_Picker_Choise_Invalid;
                    break;
                case NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_OPEN:
                    retStr = Resources.WirelessLANSetting_Choise_NWAuth_Open;
                    break;
                case NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_SHARED:
                    retStr = Resources.WirelessLANSetting_Choise_NWAuth_Shared;
                    break;
                case NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_WPA2_PSK:
                    retStr = Resources.WirelessLANSetting_Choise_NWAuth_WPA2WPA3Personal;
                    break;
                case NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_WPA_WPA2_PSK:
                    retStr = Resources.WirelessLANSetting_Choise_NWAuth_WPAWPA2WPA3Personal;
                    break;
                case NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_WPA_WPA2_EAP:
                    retStr = Resources.WirelessLANSetting_Choise_NWAuth_WPAWPA2WPA3Enterprise;
                    break;
                case NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_WPA3_EAP_192BIT:
                    retStr = Resources.WirelessLANSetting_Choise_NWAuth_WPA3Enterprise192bit;
                    break;
                case NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_OPEN_NONE:
                    retStr = Resources.WirelessLANSetting_Choise_NWAuth_None;
                    break;
                case NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_ENHANCEDOPEN:
                    retStr = Resources.WirelessLANSetting_Choise_NWAuth_EnhancedOpen;
                    break;
                default:
                    retStr = "unknown:" + inValue.ToString();
                    break;
            }
            return retStr;
        }
    }

    public class NetworkWirelessConnection
    {
        public string Name
        {
            get
            {
                return ModeString(Value);
            }
        }

        public NETWORK_WIRELESS_CONNECTION_N Value
        {
            get;
            set;
        }

        public NetworkWirelessConnection(NETWORK_WIRELESS_CONNECTION_N inValue)
        {
            Value = inValue;
        }
        /// <summary>
        /// Infrastructure and the two camera access-point modes, automatic and manual, each have
        /// their own label.
        /// </summary>
        public static string ModeString(NETWORK_WIRELESS_CONNECTION_N inValue)
        {
            string retStr = null;
            switch (inValue)
            {
                case NETWORK_WIRELESS_CONNECTION_N.NETWORK_WIRELESS_CONNECTION_INVALID:
                    retStr = Resources.COMMON_Picker_Choise_Invalid;
                    break;
                case NETWORK_WIRELESS_CONNECTION_N.NETWORK_WIRELESS_CONNECTION_INFRASTRUCTURE:
                    retStr = Resources.WirelessLANSetting_Choise_Connection_Infra;
                    break;
                case NETWORK_WIRELESS_CONNECTION_N.NETWORK_WIRELESS_CONNECTION_MICRO_AP_AUTO:
                    retStr = Resources.WirelessLANSetting_Choise_Connection_CameraAP_Auto;
                    break;
                case NETWORK_WIRELESS_CONNECTION_N.NETWORK_WIRELESS_CONNECTION_MICRO_AP_MANUAL:
                    retStr = Resources.WirelessLANSetting_Choise_Connection_CameraAP_Manual;
                    break;
                default:
                    retStr = "unknown:" + inValue.ToString();
                    break;
            }
            return retStr;
        }
    }

    /// <summary>
    /// Holds a channel as text, limited to the entries NetworkCommonUtil.ChannelStringList returns
    /// for the given isWft flag. Value has no setter, so it is fixed after construction.
    /// </summary>
    public class NetworkWirelessChannel
    {
        private string _setValue = null;

        /// <summary>
        /// inValue must not be null, since ToString is called on it. Anything missing from the list
        /// becomes "1", e.g. "99" when the list does not contain it.
        /// </summary>
        public NetworkWirelessChannel(string inValue, bool isWft)
        {
            var chStringList = NetworkCommonUtil.ChannelStringList(isWft);
            if(chStringList.Contains(inValue.ToString()))
            {
                _setValue = inValue;
            }
            else
            {
                _setValue = 1.ToString();
            }
        }

        /// <summary>
        /// Channel 0 shows as the Auto label, and any other number shows as the number plus " ch",
        /// e.g. "11" gives "11 ch".
        /// </summary>
        public string Name
        {
            get
            {
                string str = "";
                if(ChStringParser(Value)==0)
                {
                    str = Resources.COMMON_Picker_Choise_Auto;
                }
                else
                {
                    str = Value + " ch";
                }
                return str;
            }
        }

        /// <summary>
        /// int.Parse throws FormatException on non-numeric text, so Name relies on the list entries
        /// being numbers or on the "1" fallback.
        /// </summary>
        private int ChStringParser(string ch)
        {
            return int.Parse(ch);
        }

        public string Value
        {
            get
            {
                return _setValue;
            }
        }
    }


    /// <summary>
    /// Key index limited to NetworkCommonUtil.KeyIndexList. Both the constructor and the setter
    /// replace an unlisted value with 1, e.g. 9 becomes 1 if the list lacks 9.
    /// </summary>
    public class NetworkWirelessKeyIndex
    {
        private int _setValue;

        public NetworkWirelessKeyIndex(int inValue)
        {
            if (NetworkCommonUtil.KeyIndexList().Contains(inValue))
            {
                _setValue = inValue;
            }
            else
            {
                _setValue = 1;
            }
        }

        /// <summary>
        /// The label is just the number as text, with no localized wording.
        /// </summary>
        public string Name
        {
            get
            {
                return Value.ToString();
            }
        }

        public int Value
        {
            set
            {
                if(NetworkCommonUtil.KeyIndexList().Contains(value))
                {
                    _setValue = value;
                }
                else
                {
                    _setValue = 1;
                }
            }
            get
            {
                return _setValue;
            }
        }
    }

    public class NetworkEncryption
    {
        public string Name
        {
            get
            {
                return ModeString(Value);
            }
        }

        public NETWORK_ENCRYPTION_N Value
        {
            get;
            set;
        }

        public NetworkEncryption(NETWORK_ENCRYPTION_N inValue)
        {
            Value = inValue;
        }

        /// <summary>
        /// The TKIP/AES mixed mode has its own label, separate from the single AES and TKIP labels,
        /// and WEP and None are listed apart from them.
        /// </summary>
        public static string ModeString(NETWORK_ENCRYPTION_N inValue)
        {
            string retStr = null;
            switch (inValue)
            {
                case NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_INVALID:
                    retStr = Resources.COMMON_Picker_Choise_Invalid;
                    break;
                case NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_NONE:
                    retStr = Resources.WirelessLANSetting_Choise_Encryption_None;
                    break;
                case NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_AES:
                    retStr = Resources.WirelessLANSetting_Choise_Encryption_AES;
                    break;
                case NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_TKIP:
                    retStr = Resources.WirelessLANSetting_Choise_Encryption_TKIP;
                    break;
                case NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_TKIP_AES_MIXED:
                    retStr = Resources.WirelessLANSetting_Choise_Encryption_TKIP_AES_MIXED;
                    break;
                case NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_WEP:
                    retStr = Resources.WirelessLANSetting_Choise_Encryption_WEP;
                    break;
                default:
                    retStr = "unknown:" + inValue.ToString();
                    break;
            }
            return retStr;
        }
    }

    /// <summary>
    /// Has only the static mapping, with no Value or Name like the other classes.
    /// </summary>
    public class NetworkKeyFormat
    {
        /// <summary>
        /// Builds the label from the common String or HEX label plus a fixed suffix naming the
        /// character type and length, e.g. HEX_26 shows the HEX label followed by "(HEX_26)".
        /// </summary>
        public static string ModeString(NETWORK_KEY_CHAR_TYPE_N inValue)
        {
            string retStr = null;
            switch (inValue)
            {
                case NETWORK_KEY_CHAR_TYPE_N.NETWORK_KEY_CHAR_TYPE_INVALID:
                    retStr = Resources.COMMON_Picker_Choise_Invalid;
                    break;
                case NETWORK_KEY_CHAR_TYPE_N.NETWORK_KEY_CHAR_TYPE_ASCII_5:
                    retStr = Resources.COMMON_Picker_Choise_String + "(ASCII_5)";
                    break;
                case NETWORK_KEY_CHAR_TYPE_N.NETWORK_KEY_CHAR_TYPE_ASCII_13:
                    retStr = Resources.COMMON_Picker_Choise_String + "(ASCII_13)";
                    break;
                case NETWORK_KEY_CHAR_TYPE_N.NETWORK_KEY_CHAR_TYPE_ASCII_8_TO_63:
                    retStr = Resources.COMMON_Picker_Choise_String + "(ASCII_8_TO_63)";
                    break;

                case NETWORK_KEY_CHAR_TYPE_N.NETWORK_KEY_CHAR_TYPE_HEX_10:
                    retStr = Resources.COMMON_Picker_Choise_HEX + "(HEX_10)";
                    break;
                case NETWORK_KEY_CHAR_TYPE_N.NETWORK_KEY_CHAR_TYPE_HEX_26:
                    retStr = Resources.COMMON_Picker_Choise_HEX + "(HEX_26)";
                    break;
                case NETWORK_KEY_CHAR_TYPE_N.NETWORK_KEY_CHAR_TYPE_HEX_64:
                    retStr = Resources.COMMON_Picker_Choise_HEX + "(HEX_64)";
                    break;
                default:
                    retStr = "unknown:" + inValue.ToString();
                    break;
            }
            return retStr;
        }
    }
}
