/*
 * Wraps enum values from the NIFParseWrap library in small objects whose Name gives the text a
 * picker shows. Each enum wrapper keeps the raw value in a settable Value and builds Name on every
 * read by passing Value to its own static switch. That switch maps each known member to a
 * localized string from ENST.Resources, and sends anything else to a default that shows "unknown:"
 * plus the value's ToString. The static methods can also be called without an instance to label a
 * raw value. CommonPickerListName instead holds fixed text that is given to its constructor.
 */
using DotnetEdsNIFParse;

namespace ENST
{
    /// <summary>
    /// Name for common display
    /// </summary>
    public class CommonPickerListName
    {
        /// <summary>
        /// The text is stored as given, with no null or empty check. Unlike the enum wrappers, Name
        /// here has a setter and is the only value the picker shows.
        /// </summary>
        public CommonPickerListName(string inStr)
        {
            // Name is the only member the constructor sets.
            Name = inStr;
        }

        /// <summary>
        /// This is a plain auto-property, so the picker text changes only when it is assigned
        /// directly.
        /// </summary>
        public string Name { get; set; }

        private string _data;
    }

    /// <summary>
    /// NetworkCommunicationMode-n name for display
    /// </summary>
    public class NetworkCommunication
    {
        /// <summary>
        /// The constructor stores the mode without checking it. A value cast from an integer with
        /// no matching member is accepted here and is later shown through the default branch of
        /// ModeString.
        /// </summary>
        public NetworkCommunication(NIFParseWrap.NETWORK_COMMUNICATION_MODE_N inValue)
        {
            // No text is stored at construction; Name is built from this value only when it is
            // read.
            Value = inValue;
        }

        /// <summary>
        /// The name is computed from Value on every read, so it follows any later change to Value.
        /// </summary>
        public string Name
        {
            get
            {
                return ModeString(Value);
            }
            
        }

        /// <summary>
        /// Value is the single source for Name. To change what a picker item shows, assign a new
        /// Value, because Name has no setter.
        /// </summary>
        public NIFParseWrap.NETWORK_COMMUNICATION_MODE_N Value { get; set; }

        /// <summary>
        /// Convert mode string.
        /// </summary>
        /// <param name="inValue"></param>
        /// <returns></returns>
        public static string ModeString(NIFParseWrap.NETWORK_COMMUNICATION_MODE_N inValue)
        {
            // Values not in the switch are shown as "unknown:" followed by the enum name or
            // number, not as null.
            string ret = null;
            // Each supported mode has its own resource entry. The resource names do not follow the
            // enum names: PTP_PC reads the _EU entry and PTP_MOBILE reads the _SP entry, so the
            // display text for those modes is edited under those keys.
            switch (inValue)
            {
                case NIFParseWrap.NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_FTP:
                    ret = ENST.Resources.ActsEdit_Picker_Choise_FTP;
                    break;
                case NIFParseWrap.NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_BROWSERREMOTE:
                    ret = ENST.Resources.ActsEdit_Picker_Choise_BR;
                    break;
                case NIFParseWrap.NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_PTP_PC:
                    ret = ENST.Resources.ActsEdit_Picker_Choise_EU;
                    break;
                case NIFParseWrap.NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_PTP_MOBILE:
                    ret = ENST.Resources.ActsEdit_Picker_Choise_SP;
                    break;
                default:
                    // For a value that has no named member, ToString gives its number, so an
                    // undefined value of 9 is shown as "unknown:9". A named member with no case
                    // shows its member name after the prefix.
                    ret = "unknown:" + inValue.ToString();
                    break;
            }
            return ret;
        }
    }

    /// <summary>
    /// NetworkFtpMode-n name for display
    /// </summary>
    public class PassiveMode
    {
        /// <summary>
        /// The wrapper stores the FTP mode as is. Name reflects any later assignment to Value.
        /// </summary>
        public PassiveMode(NIFParseWrap.NETWORK_FTP_MODE_N inValue)
        {
            Value = inValue;
        }

        public string Name
        {
            get
            {
                // Name gives the same text as calling PassiveModeString directly on Value.
                return PassiveModeString(Value);
            }

        }

        public NIFParseWrap.NETWORK_FTP_MODE_N Value { get; set; }

        /// <summary>
        /// The INVALID case uses the shared COMMON_Picker_Choise_Invalid text. PathOption,
        /// FtpOption, FtpMode, NetworkInterface and ProxyOption use the same entry, so editing it
        /// changes all of those pickers.
        /// </summary>
        public static string PassiveModeString(NIFParseWrap.NETWORK_FTP_MODE_N inValue)
        {
            string ret = null;
            switch (inValue)
            {
                case NIFParseWrap.NETWORK_FTP_MODE_N.NETWORK_FTP_MODE_INVALID:         /* Invalid                                        */
                    ret = ENST.Resources.COMMON_Picker_Choise_Invalid;
                    break;
                case NIFParseWrap.NETWORK_FTP_MODE_N.NETWORK_FTP_MODE_ACTIVE:          /* Active mode                                    */
                    // The picker shows this setting as use or no use of passive mode, so Active
                    // maps to the "no use" text.
                    ret = ENST.Resources.COMMON_Picker_Choise_NoUse;
                    break;
                // Passive maps to COMMON_Picker_Choise_Use. ProxyOption uses the same resource, so
                // editing that text also changes the proxy picker.
                case NIFParseWrap.NETWORK_FTP_MODE_N.NETWORK_FTP_MODE_PASSIVE:         /* Passive mode                                   */
                    ret = ENST.Resources.COMMON_Picker_Choise_Use;
                    break;
                default:
                    ret = "unknown:" + inValue.ToString();
                    break;
            }
            return ret;
        }
    }

    /// <summary>
    /// NetworkFtpPathOption-n name for display
    /// </summary>
    public class PathOption
    {
        /// <summary>
        /// The path option value is stored without validation. An undefined value reaches the
        /// default branch of PathOptionString.
        /// </summary>
        public PathOption(NIFParseWrap.NETWORK_FTP_PATH_OPTION_N inValue)
        {
            Value = inValue;
        }

        public string Name
        {
            get
            {
                return PathOptionString(Value);
            }
            
        }

        public NIFParseWrap.NETWORK_FTP_PATH_OPTION_N Value { get; set; }

        /// <summary>
        /// OFF is shown with the DefaultSetting text and ON with the Camera text, so the picker
        /// never shows the words Off or On.
        /// </summary>
        public static string PathOptionString(NIFParseWrap.NETWORK_FTP_PATH_OPTION_N inValue)
        {
            string ret = null;
            switch (inValue)
            {
                case NIFParseWrap.NETWORK_FTP_PATH_OPTION_N.NETWORK_FTP_PATH_OPTION_INVALID:         /* Invalid                                        */
                    ret = ENST.Resources.COMMON_Picker_Choise_Invalid;
                    break;
                case NIFParseWrap.NETWORK_FTP_PATH_OPTION_N.NETWORK_FTP_PATH_OPTION_OFF:          
                    ret = ENST.Resources.FTPSetting_Picker_Choise_PathOption_DefaultSetting;
                    break;
                case NIFParseWrap.NETWORK_FTP_PATH_OPTION_N.NETWORK_FTP_PATH_OPTION_ON:         
                    ret = ENST.Resources.FTPSetting_Picker_Choise_PathOption_Camera;
                    break;
                default:
                    ret = "unknown:" + inValue.ToString();
                    break;
            }
            return ret;
        }
    }

    /// <summary>
    /// NetworkFtpOption-n name for display
    /// </summary>
    public class FtpOption
    {
        /// <summary>
        /// The wrapper keeps the overwrite option as Value, and Name reads it on each access.
        /// </summary>
        public FtpOption(NIFParseWrap.NETWORK_FTP_OPTION_N inValue)
        {
            Value = inValue;
        }

        public string Name
        {
            get
            {
                return FtpOptionString(Value);
            }

        }

        public NIFParseWrap.NETWORK_FTP_OPTION_N Value { get; set; }

        /// <summary>
        /// OFF maps to the NotPermitOverwrite text and ON to PermitOverwrite. Swapping these cases
        /// would invert what the user believes the setting does.
        /// </summary>
        public static string FtpOptionString(NIFParseWrap.NETWORK_FTP_OPTION_N inValue)
        {
            string ret = null;
            switch (inValue)
            {
                case NIFParseWrap.NETWORK_FTP_OPTION_N.NETWORK_FTP_OPTION_INVALID:         /* Invalid                                        */
                    ret = ENST.Resources.COMMON_Picker_Choise_Invalid;
                    break;
                case NIFParseWrap.NETWORK_FTP_OPTION_N.NETWORK_FTP_OPTION_OFF:
                    ret = ENST.Resources.FTPSetting_Picker_Choise_FtpOption_NotPermitOverwrite;
                    break;
                case NIFParseWrap.NETWORK_FTP_OPTION_N.NETWORK_FTP_OPTION_ON:
                    ret = ENST.Resources.FTPSetting_Picker_Choise_FtpOption_PermitOverwrite;
                    break;
                default:
                    ret = "unknown:" + inValue.ToString();
                    break;
            }
            return ret;
        }
    }

    /// <summary>
    /// NetworkFtpsMode-n name for display
    /// </summary>
    public class FtpMode
    {
        /// <summary>
        /// The class is named FtpMode, but it wraps NETWORK_FTPS_MODE_N, and its static mapper is
        /// FtpsModeString.
        /// </summary>
        public FtpMode(NIFParseWrap.NETWORK_FTPS_MODE_N inValue)
        {
            Value = inValue;
        }

        public string Name
        {
            get
            {
                return FtpsModeString(Value);
            }

        }

        public NIFParseWrap.NETWORK_FTPS_MODE_N Value { get; set; }

        public static string FtpsModeString(NIFParseWrap.NETWORK_FTPS_MODE_N inValue)
        {
            string ret = null;
            // FTP, FTPS and SFTP each have their own FTPSetting resource, and INVALID uses the
            // common Invalid text. Any other value falls to the default branch.
            switch (inValue)
            {
                case NIFParseWrap.NETWORK_FTPS_MODE_N.NETWORK_FTPS_MODE_INVALID: /* Invalid                                        */
                    ret = ENST.Resources.COMMON_Picker_Choise_Invalid;
                    break;
                case NIFParseWrap.NETWORK_FTPS_MODE_N.NETWORK_FTPS_MODE_FTP:        /* FTP                                        */
                    ret = ENST.Resources.FTPSetting_Picker_Choise_FtpsMode_FTP;
                    break;
                case NIFParseWrap.NETWORK_FTPS_MODE_N.NETWORK_FTPS_MODE_FTPS:       /* FTPS                                       */
                    ret = ENST.Resources.FTPSetting_Picker_Choise_FtpsMode_FTPS;
                    break;
                case NIFParseWrap.NETWORK_FTPS_MODE_N.NETWORK_FTPS_MODE_SFTP:       /* SFTP                                       */
                    ret = ENST.Resources.FTPSetting_Picker_Choise_FtpsMode_SFTP;
                    break;
                default:
                    ret = "unknown:" + inValue.ToString();
                    break;
            }
            return ret;
        }
    }

    /// <summary>
    /// NetworkFtpsTrust-n name for display
    /// </summary>
    public class FtpsTrust
    {
        /// <summary>
        /// The trust value is stored without validation, as in the other wrappers.
        /// </summary>
        public FtpsTrust(NIFParseWrap.NETWORK_FTPS_TRUST_N inValue)
        {
            Value = inValue;
        }

        public string Name
        {
            get
            {
                return FtpsTrustString(Value);
            }

        }

        public NIFParseWrap.NETWORK_FTPS_TRUST_N Value { get; set; }

        public static string FtpsTrustString(NIFParseWrap.NETWORK_FTPS_TRUST_N inValue)
        {
            string ret = null;
            // This switch has no INVALID case, unlike most of the others. Any value other than
            // FALSE or TRUE is shown with the "unknown:" prefix.
            switch (inValue)
            {
                case NIFParseWrap.NETWORK_FTPS_TRUST_N.NETWORK_FTPS_TRUST_FALSE: 
                    ret = ENST.Resources.COMMON_Picker_NotTrust;
                    break;
                case NIFParseWrap.NETWORK_FTPS_TRUST_N.NETWORK_FTPS_TRUST_TRUE:
                    ret = ENST.Resources.COMMON_Picker_Trust;
                    break;
                default:
                    ret = "unknown:" + inValue.ToString();
                    break;
            }
            return ret;
        }
    }


    /// <summary>
    /// NetworkFtpsCipher-n name for display
    /// </summary>
    public class FtpsCipher
    {
        /// <summary>
        /// The class is named FtpsCipher, but it wraps NETWORK_FTPS_DATA_N.
        /// </summary>
        public FtpsCipher(NIFParseWrap.NETWORK_FTPS_DATA_N inValue)
        {
            Value = inValue;
        }

        public string Name
        {
            get
            {
                return FtpsCipherString(Value);
            }

        }

        public NIFParseWrap.NETWORK_FTPS_DATA_N Value { get; set; }

        public static string FtpsCipherString(NIFParseWrap.NETWORK_FTPS_DATA_N inValue)
        {
            string ret = null;
            // PLAIN shows the NotCipher text and CIPHER shows the Cipher text. As with FtpsTrust,
            // no invalid member is mapped, so other values fall to the default branch.
            switch (inValue)
            {
                case NIFParseWrap.NETWORK_FTPS_DATA_N.NETWORK_FTPS_DATA_PLAIN: 
                    ret = ENST.Resources.COMMON_Picker_NotCipher;
                    break;
                case NIFParseWrap.NETWORK_FTPS_DATA_N.NETWORK_FTPS_DATA_CIPHER:
                    ret = ENST.Resources.COMMON_Picker_Cipher;
                    break;
                default:
                    ret = "unknown:" + inValue.ToString();
                    break;
            }
            return ret;
        }
    }

    /// <summary>
    /// NetworkAvailableTransMethod-n name for display
    /// </summary>
    public class NetworkInterface
    {
        /// <summary>
        /// This class name is the same as System.Net.NetworkInformation.NetworkInterface, so code
        /// that imports both namespaces must qualify it.
        /// </summary>
        public NetworkInterface(NIFParseWrap.NETWORK_AVAILABLE_TRANS_METHOD_N inValue)
        {
            // The transfer method is stored as given, and Name is built from it on each read.
            Value = inValue;
        }

        public string Name
        {
            get
            {
                return NetworkIFString(Value);
            }

        }

        public NIFParseWrap.NETWORK_AVAILABLE_TRANS_METHOD_N Value { get; set; }

        public static string NetworkIFString(NIFParseWrap.NETWORK_AVAILABLE_TRANS_METHOD_N inValue)
        {
            string ret = null;
            // INVALID, Ether, built-in wireless and WFT wireless each map to their own NwstSetting
            // resource, apart from INVALID, which uses the common Invalid text.
            switch (inValue)
            {
                case NIFParseWrap.NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_INVALID:  /* Invalid                                        */
                    ret = ENST.Resources.COMMON_Picker_Choise_Invalid;
                    break;
                case NIFParseWrap.NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_ETHER:    /* Ether                                          */
                    ret = ENST.Resources.NwstSetting_Picker_Choise_NWInterface_Ether;
                    break;
                case NIFParseWrap.NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_BUILT_IN_WIRELESS:    /* InWireless                                     */
                    ret = ENST.Resources.NwstSetting_Picker_Choise_NWInterface_InWireless;
                    break;
                case NIFParseWrap.NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_WFT_WIRELESS:    /* WFTWireless                                    */
                    ret = ENST.Resources.NwstSetting_Picker_Choise_NWInterface_WFTWireless;
                    break;
                default:
                    ret = "unknown:" + inValue.ToString();
                    break;
            }
            return ret;
        }
    }

    /// <summary>
    /// NetworkProxyServer-n name for display
    /// </summary>
    public class ProxyOption
    {
        /// <summary>
        /// The proxy setting is stored without checks, and Name follows any later change to Value.
        /// </summary>
        public ProxyOption(NIFParseWrap.NETWORK_PROXY_SERVER_N inValue)
        {
            Value = inValue;
        }

        public string Name
        {
            get
            {
                return ProxyOptionString(Value);
            }

        }

        public NIFParseWrap.NETWORK_PROXY_SERVER_N Value { get; set; }

        public static string ProxyOptionString(NIFParseWrap.NETWORK_PROXY_SERVER_N inValue)
        {
            string ret = null;
            // NO_USE and USE read the same COMMON resources as PassiveMode's ACTIVE and PASSIVE
            // cases, so both pickers show identical use and no-use wording.
            switch (inValue)
            {
                case NIFParseWrap.NETWORK_PROXY_SERVER_N.NETWORK_PROXY_SERVER_INVALID:         /* Invalid                                        */
                    ret = ENST.Resources.COMMON_Picker_Choise_Invalid;
                    break;
                case NIFParseWrap.NETWORK_PROXY_SERVER_N.NETWORK_PROXY_SERVER_NO_USE:
                    ret = ENST.Resources.COMMON_Picker_Choise_NoUse;
                    break;
                case NIFParseWrap.NETWORK_PROXY_SERVER_N.NETWORK_PROXY_SERVER_USE:
                    ret = ENST.Resources.COMMON_Picker_Choise_Use;
                    break;
                default:
                    // As in the other mappers, the default branch gives a non-null string, so Name
                    // never returns null.
                    ret = "unknown:" + inValue.ToString();
                    break;
            }
            return ret;
        }
    }
}
