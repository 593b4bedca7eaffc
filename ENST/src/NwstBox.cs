/*
 * Models a network profile as nested boxes: the profile holds its name, transfer method, IPv6 flag
 * and one wireless, IPv4 and IPv6 box, and the wireless box holds the encryption box. Every
 * constructor writes a default for each field it sets, and each property reads or writes one field
 * by its container ID, turning a missing string into an empty one and a missing IPv4 address into
 * four zero bytes. The Items methods turn a profile into label and value rows; the descriptions
 * are built from these rows, and IsMatchBox compares two profiles by the text of their raw rows.
 * Id and Version are plain properties beside the fields, and the network page uses Id to find an
 * edited profile again.
 */
using static DotnetEdsNIFParse.NIFParseWrap;

namespace ENST
{
    /// <summary>
    /// A network profile: its name, transfer method, wireless and TCP/IP settings.
    /// </summary>
    public class NwstBox : AbsBox
    {
        /// <summary>
        /// Version stamped on each profile made by the parameterless constructor; the copy
        /// constructor takes the source's value instead.
        /// </summary>
        public static int VERSION_NWSTBOX = 1;

        protected override string boxType => "NWST";

        public NwstBox()
        {
            // A new profile is an Ethernet profile with IPv6 off, yet it still carries default
            // wireless, IPv4 and IPv6 boxes; Items shows the wireless and IPv6 rows only once Nmtd
            // or V6us call for them.
            SetNewData(ContainerID.kEdsDataID_Nwst_nmme, "");
            SetNewData(ContainerID.kEdsDataID_Nwst_nmtd, (uint)NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_ETHER);
            SetNewData(ContainerID.kEdsDataID_Nwst_v6us, false);
            SetNewData(ContainerID.kEdsContainerID_Root_Data_Nset_Nwst_Wset, new WsetBox());
            SetNewData(ContainerID.kEdsContainerID_Root_Data_Nset_Nwst_Ipv4, new Ipv4Box());
            SetNewData(ContainerID.kEdsContainerID_Root_Data_Nset_Nwst_Ipv6, new Ipv6Box());
        }

        /// <summary>
        /// A deep copy that keeps the source's Id and Version.
        /// </summary>
        public NwstBox(NwstBox inSource) : this()
        {
            // Id and Version are carried over so that the network page's lookup by Id finds the
            // copy of an edited profile; a null source throws a NullReferenceException here,
            // unlike the network set's copy constructor.
            Id = inSource.Id;
            Version = inSource.Version;
            CopyFrom(inSource);
        }

        /// <summary>
        /// Each profile gets a fresh Guid unless the copy constructor overwrites it, so two
        /// profiles with equal fields still differ by Id.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        public int Version { get; set; } = VERSION_NWSTBOX;

        public string Nmme
        {
            get => GetStringData(ContainerID.kEdsDataID_Nwst_nmme) ?? "";
            set => SetNewData(ContainerID.kEdsDataID_Nwst_nmme, value ?? "");
        }

        /// <summary>
        /// An empty name shows as the no-name text in parentheses, so a picker bound to this shows
        /// no blank entry.
        /// </summary>
        public string Nmme_ForDisp { get => Nmme.Equals("") ? "(" + Resources.COMMON_Picker_Setting_NoName + ")" : Nmme; }

        public NETWORK_AVAILABLE_TRANS_METHOD_N Nmtd
        {
            get => (NETWORK_AVAILABLE_TRANS_METHOD_N)GetUInt32Data(ContainerID.kEdsDataID_Nwst_nmtd);
            set => SetNewData(ContainerID.kEdsDataID_Nwst_nmtd, (uint)value);
        }

        public bool V6us
        {
            get => GetBoolData(ContainerID.kEdsDataID_Nwst_v6us);
            set => SetNewData(ContainerID.kEdsDataID_Nwst_v6us, value);
        }

        public WsetBox Wset
        {
            get => (WsetBox)GetDeserializedData(ContainerID.kEdsContainerID_Root_Data_Nset_Nwst_Wset, typeof(WsetBox));
            set => SetNewData(ContainerID.kEdsContainerID_Root_Data_Nset_Nwst_Wset, value);
        }

        public Ipv4Box Ipv4
        {
            get => (Ipv4Box)GetDeserializedData(ContainerID.kEdsContainerID_Root_Data_Nset_Nwst_Ipv4, typeof(Ipv4Box));
            set => SetNewData(ContainerID.kEdsContainerID_Root_Data_Nset_Nwst_Ipv4, value);
        }

        public Ipv6Box Ipv6
        {
            get => (Ipv6Box)GetDeserializedData(ContainerID.kEdsContainerID_Root_Data_Nset_Nwst_Ipv6, typeof(Ipv6Box));
            set => SetNewData(ContainerID.kEdsContainerID_Root_Data_Nset_Nwst_Ipv6, value);
        }

        /// <summary>
        /// Rows start with a section header whose value is empty, then the name and method indented
        /// by two spaces; inRaw only changes the wireless key row, since the IPv4 and IPv6 rows
        /// take no flag.
        /// </summary>
        internal List<(string, string)> Items(bool inRaw = false)
        {
            var items = new List<(string, string)>
            {
                (BoxText.Section(Resources.NetworkSettingNwst_Label_NwstSetting), ""),
                ("  " + Resources.Box_Label_Nmme, Nmme),
                ("  " + Resources.Box_Label_Nmtd, NetworkInterface.NetworkIFString(Nmtd)),
            };
            // Any method other than Ethernet adds the wireless rows, so an Ethernet profile's
            // wireless box affects neither its description nor IsMatchBox.
            if (Nmtd != NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_ETHER)
            {
                items.AddRange(Wset.Items(inRaw));
            }
            items.AddRange(Ipv4.Items());
            // IPv6 rows appear only when V6us is set, while the IPv4 rows come for every profile.
            if (V6us)
            {
                items.AddRange(Ipv6.Items());
            }
            return items;
        }

        /// <summary>
        /// The description follows the same rows as the match check, but with the wireless key
        /// masked.
        /// </summary>
        public override string Description { get => ToString(Items()); }

        public string DescriptionTag { get => BoxText.Tags(Items()); }

        public string DescriptionData { get => BoxText.Values(Items()); }

        public static bool IsMatchBox(NwstBox inBox1, NwstBox inBox2)
        {
            // Two profiles match when their raw rows render to the same text, whatever their Ids;
            // fields left out of Items, such as the secondary DNS or the wireless box of an
            // Ethernet profile, never break a match.
            return inBox1 != null && inBox2 != null && inBox1.ToString(inBox1.Items(true)) == inBox2.ToString(inBox2.Items(true));
        }
    }

    /// <summary>
    /// Wireless setting of a profile: connection type, SSID, channel and authentication.
    /// </summary>
    public class WsetBox : AbsBox
    {
        protected override string boxType => "WSET";

        public WsetBox()
        {
            // A new wireless setting is infrastructure mode, with an empty SSID, channel 0 and
            // open authentication, and holds a default encryption box.
            SetNewData(ContainerID.kEdsDataID_Wset_ctyp, (uint)NETWORK_WIRELESS_CONNECTION_N.NETWORK_WIRELESS_CONNECTION_INFRASTRUCTURE);
            SetNewData(ContainerID.kEdsDataID_Wset_ssid, "");
            SetNewData(ContainerID.kEdsDataID_Wset_nwch, 0u);
            SetNewData(ContainerID.kEdsDataID_Wset_wnau, (uint)NETWORK_AUTHENTICATION_N.NETWORK_AUTHENTICATION_OPEN);
            SetNewData(ContainerID.kEdsContainerID_Root_Data_Nset_Nwst_Wset_Wnab, new WnabBox());
        }

        public NETWORK_WIRELESS_CONNECTION_N Ctyp
        {
            get => (NETWORK_WIRELESS_CONNECTION_N)GetUInt32Data(ContainerID.kEdsDataID_Wset_ctyp);
            set => SetNewData(ContainerID.kEdsDataID_Wset_ctyp, (uint)value);
        }

        public string SSID
        {
            get => GetStringData(ContainerID.kEdsDataID_Wset_ssid) ?? "";
            set => SetNewData(ContainerID.kEdsDataID_Wset_ssid, value ?? "");
        }

        public uint Nwch
        {
            get => GetUInt32Data(ContainerID.kEdsDataID_Wset_nwch);
            set => SetNewData(ContainerID.kEdsDataID_Wset_nwch, value);
        }

        public NETWORK_AUTHENTICATION_N Wnau
        {
            get => (NETWORK_AUTHENTICATION_N)GetUInt32Data(ContainerID.kEdsDataID_Wset_wnau);
            set => SetNewData(ContainerID.kEdsDataID_Wset_wnau, (uint)value);
        }

        public WnabBox Wnab
        {
            get => (WnabBox)GetDeserializedData(ContainerID.kEdsContainerID_Root_Data_Nset_Nwst_Wset_Wnab, typeof(WnabBox));
            set => SetNewData(ContainerID.kEdsContainerID_Root_Data_Nset_Nwst_Wset_Wnab, value);
        }

        /// <summary>
        /// The encryption fields are read through Wnab; the key shows as one asterisk per character
        /// unless inRaw is set, so a key "abc12" reads "*****" in descriptions while IsMatchBox
        /// still compares the key itself.
        /// </summary>
        internal List<(string, string)> Items(bool inRaw)
        {
            return new List<(string, string)>
            {
                ("  " + Resources.Box_Label_Ctyp, NetworkWirelessConnection.ModeString(Ctyp)),
                ("  " + Resources.Box_Label_SSID, SSID),
                ("  " + Resources.Box_Label_Nwch, Nwch.ToString()),
                ("  " + Resources.Box_Label_Wnau, NetworkAuthentication.ModeString(Wnau)),
                ("  " + Resources.Box_Label_Crtp, NetworkEncryption.ModeString(Wnab.Crtp)),
                ("  " + Resources.Box_Label_Ewki, Wnab.Ewki.ToString()),
                ("  " + Resources.Box_Label_Ekct, NetworkKeyFormat.ModeString(Wnab.Ekct)),
                ("  " + Resources.Box_Label_Ekey, inRaw ? Wnab.Ekey : new string('*', Wnab.Ekey.Length)),
            };
        }
    }

    /// <summary>
    /// Encryption of a wireless setting: cipher, key index, key format and key.
    /// </summary>
    public class WnabBox : AbsBox
    {
        protected override string boxType => "WNAB";

        public WnabBox()
        {
            SetNewData(ContainerID.kEdsDataID_Wnab_crtp, (uint)NETWORK_ENCRYPTION_N.NETWORK_ENCRYPTION_NONE);
            // The key index starts at 1, while the key itself is empty and its format is the
            // invalid value.
            SetNewData(ContainerID.kEdsDataID_Wnab_ewki, 1u);
            SetNewData(ContainerID.kEdsDataID_Wnab_ekct, (uint)NETWORK_KEY_CHAR_TYPE_N.NETWORK_KEY_CHAR_TYPE_INVALID);
            SetNewData(ContainerID.kEdsDataID_Wnab_ekey, "");
        }

        public NETWORK_ENCRYPTION_N Crtp
        {
            get => (NETWORK_ENCRYPTION_N)GetUInt32Data(ContainerID.kEdsDataID_Wnab_crtp);
            set => SetNewData(ContainerID.kEdsDataID_Wnab_crtp, (uint)value);
        }

        public uint Ewki
        {
            get => GetUInt32Data(ContainerID.kEdsDataID_Wnab_ewki);
            set => SetNewData(ContainerID.kEdsDataID_Wnab_ewki, value);
        }

        public NETWORK_KEY_CHAR_TYPE_N Ekct
        {
            get => (NETWORK_KEY_CHAR_TYPE_N)GetUInt32Data(ContainerID.kEdsDataID_Wnab_ekct);
            set => SetNewData(ContainerID.kEdsDataID_Wnab_ekct, (uint)value);
        }

        public string Ekey
        {
            get => GetStringData(ContainerID.kEdsDataID_Wnab_ekey) ?? "";
            set => SetNewData(ContainerID.kEdsDataID_Wnab_ekey, value ?? "");
        }
    }

    /// <summary>
    /// IPv4 setting of a profile; addresses are 4 bytes each.
    /// </summary>
    public class Ipv4Box : AbsBox
    {
        protected override string boxType => "IPV4";

        public Ipv4Box()
        {
            // A new IPv4 setting uses DHCP and automatic DNS, with every address four zero bytes.
            SetNewData(ContainerID.kEdsDataID_Ipv4_ipat, (uint)NETWORK_IP_ADDRESSING_N.NETWORK_IP_ADDRESSING_DHCP_CLIENT);
            SetNewData(ContainerID.kEdsDataID_Ipv4_ipad, new byte[4]);
            SetNewData(ContainerID.kEdsDataID_Ipv4_sbnm, new byte[4]);
            SetNewData(ContainerID.kEdsDataID_Ipv4_gwad, new byte[4]);
            SetNewData(ContainerID.kEdsDataID_Ipv4_pdns, new byte[4]);
            SetNewData(ContainerID.kEdsDataID_Ipv4_sdns, new byte[4]);
            SetNewData(ContainerID.kEdsDataID_Ipv4_dnss, (uint)NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_AUTO);
        }

        public NETWORK_IP_ADDRESSING_N Ipat
        {
            get => (NETWORK_IP_ADDRESSING_N)GetUInt32Data(ContainerID.kEdsDataID_Ipv4_ipat);
            set => SetNewData(ContainerID.kEdsDataID_Ipv4_ipat, (uint)value);
        }

        public byte[] Ipad { get => GetBytes(ContainerID.kEdsDataID_Ipv4_ipad); set => SetBytes(ContainerID.kEdsDataID_Ipv4_ipad, value); }

        public byte[] Sbnm { get => GetBytes(ContainerID.kEdsDataID_Ipv4_sbnm); set => SetBytes(ContainerID.kEdsDataID_Ipv4_sbnm, value); }

        public byte[] Gwad { get => GetBytes(ContainerID.kEdsDataID_Ipv4_gwad); set => SetBytes(ContainerID.kEdsDataID_Ipv4_gwad, value); }

        public byte[] Pdns { get => GetBytes(ContainerID.kEdsDataID_Ipv4_pdns); set => SetBytes(ContainerID.kEdsDataID_Ipv4_pdns, value); }

        public byte[] Sdns { get => GetBytes(ContainerID.kEdsDataID_Ipv4_sdns); set => SetBytes(ContainerID.kEdsDataID_Ipv4_sdns, value); }

        public NETWORK_DNS_SETTING_N Dnss
        {
            get => (NETWORK_DNS_SETTING_N)GetUInt32Data(ContainerID.kEdsDataID_Ipv4_dnss);
            set => SetNewData(ContainerID.kEdsDataID_Ipv4_dnss, (uint)value);
        }

        /// <summary>
        /// Returns a clone, so editing the returned array leaves the stored address as it was; a
        /// missing field reads as four zero bytes.
        /// </summary>
        private byte[] GetBytes(ContainerID inId) => (byte[])GetBytesData(inId)?.Clone() ?? new byte[4];

        /// <summary>
        /// Stores a clone, so the caller's array can change later without touching the box; null
        /// stores four zero bytes, while an array of another length is stored as given.
        /// </summary>
        private void SetBytes(ContainerID inId, byte[] inValue) => SetNewData(inId, (byte[])inValue?.Clone() ?? new byte[4]);

        /// <summary>
        /// The secondary DNS has no row, so it is absent from the descriptions, and two profiles
        /// that differ only there still match.
        /// </summary>
        internal List<(string, string)> Items()
        {
            return new List<(string, string)>
            {
                ("  " + Resources.Box_Label_Ipat, NetworkIpSetting.ModeString(Ipat)),
                ("  " + Resources.Box_Label_Ipad, NetworkCommonUtil.ConvertIPv4ByteToStr(Ipad)),
                ("  " + Resources.Box_Label_Sbnm, NetworkCommonUtil.ConvertIPv4ByteToStr(Sbnm)),
                ("  " + Resources.Box_Label_Gwad, NetworkCommonUtil.ConvertIPv4ByteToStr(Gwad)),
                ("  " + Resources.Box_Label_Dnss, NetworkDnsSetting.ModeString(Dnss)),
                ("  " + Resources.Box_Label_Pdns, NetworkCommonUtil.ConvertIPv4ByteToStr(Pdns)),
            };
        }
    }

    /// <summary>
    /// IPv6 setting of a profile.
    /// </summary>
    public class Ipv6Box : AbsBox
    {
        protected override string boxType => "IPV6";

        public Ipv6Box()
        {
            // A new IPv6 setting has every flag off, empty address strings, prefix length 64,
            // automatic DNS and the three dbg fields at 0.
            SetNewData(ContainerID.kEdsDataID_Ipv6_ivss, false);
            SetNewData(ContainerID.kEdsDataID_Ipv6_ivd6, false);
            SetNewData(ContainerID.kEdsDataID_Ipv6_ivms, false);
            SetNewData(ContainerID.kEdsDataID_Ipv6_v6ad, "");
            SetNewData(ContainerID.kEdsDataID_Ipv6_v6pf, 64u);
            SetNewData(ContainerID.kEdsDataID_Ipv6_v6gw, "");
            SetNewData(ContainerID.kEdsDataID_Ipv6_v6pd, "");
            SetNewData(ContainerID.kEdsDataID_Ipv6_v6sd, "");
            SetNewData(ContainerID.kEdsDataID_Ipv6_6dss, (uint)NETWORK_DNS_SETTING_N.NETWORK_DNS_SETTING_AUTO);
            SetNewData(ContainerID.kEdsDataID_Ipv6_dbga, 0u);
            SetNewData(ContainerID.kEdsDataID_Ipv6_dbgb, 0u);
            SetNewData(ContainerID.kEdsDataID_Ipv6_dbgc, 0u);
        }

        public bool Ivms
        {
            get => GetBoolData(ContainerID.kEdsDataID_Ipv6_ivms);
            set => SetNewData(ContainerID.kEdsDataID_Ipv6_ivms, value);
        }

        public string V6ad { get => GetStringData(ContainerID.kEdsDataID_Ipv6_v6ad) ?? ""; set => SetNewData(ContainerID.kEdsDataID_Ipv6_v6ad, value ?? ""); }

        public uint V6pf { get => GetUInt32Data(ContainerID.kEdsDataID_Ipv6_v6pf); set => SetNewData(ContainerID.kEdsDataID_Ipv6_v6pf, value); }

        public string V6gw { get => GetStringData(ContainerID.kEdsDataID_Ipv6_v6gw) ?? ""; set => SetNewData(ContainerID.kEdsDataID_Ipv6_v6gw, value ?? ""); }

        public string V6pd { get => GetStringData(ContainerID.kEdsDataID_Ipv6_v6pd) ?? ""; set => SetNewData(ContainerID.kEdsDataID_Ipv6_v6pd, value ?? ""); }

        public NETWORK_DNS_SETTING_N _6dss
        {
            get => (NETWORK_DNS_SETTING_N)GetUInt32Data(ContainerID.kEdsDataID_Ipv6_6dss);
            set => SetNewData(ContainerID.kEdsDataID_Ipv6_6dss, (uint)value);
        }

        /// <summary>
        /// Ivms picks the manual or the auto text, and the address row joins address and prefix, so
        /// "fe80::1" with V6pf 64 reads "fe80::1/64" and an empty address reads "/64".
        /// </summary>
        internal List<(string, string)> Items()
        {
            return new List<(string, string)>
            {
                ("  " + Resources.Box_Label_Ivms, Ivms ? Resources.COMMON_Picker_Choise_Manual : Resources.COMMON_Picker_Choise_Auto),
                ("  " + Resources.Box_Label_V6ad, V6ad + "/" + V6pf),
                ("  " + Resources.Box_Label_V6gw, V6gw),
                ("  " + Resources.Box_Label_6dss, NetworkDnsSetting.ModeString(_6dss)),
                ("  " + Resources.Box_Label_V6pd, V6pd),
            };
        }
    }
}
