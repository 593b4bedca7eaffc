/*
 * Models one transfer site and its per-mode settings as nested boxes, each keeping its values
 * under container IDs through the AbsBox helpers SetNewData and the Get…Data readers. ActsBox
 * holds the name, the mode and one ActsModeContainer, which is filled at construction with the
 * sub-boxes that mode needs; switching Mode swaps that container for a fresh one. Items builds
 * label and value rows that the description properties and IsMatchBox turn into text, masking
 * passwords unless inRaw is set. The host and streaming boxes from PchiBox on only write defaults
 * and expose no accessors.
 */
using static DotnetEdsNIFParse.NIFParseWrap;

namespace ENST
{
    /// <summary>
    /// A transfer setting (site): its name, communication mode and the mode's own container.
    /// </summary>
    public class ActsBox : AbsBox
    {
        /// <summary>
        /// Starting value of Version for every new box; the copy constructor replaces it with the
        /// source's value.
        /// </summary>
        public static int VERSION_ACTSBOX = 1;

        protected override string boxType => "ACTS";

        public ActsBox()
        {
            SetNewData(ContainerID.kEdsDataID_Acts_anme, "");
            // The stored mode and the container built on the next line must agree: both are FTP,
            // so a new site already carries the FTP sub-boxes that Items reads.
            SetNewData(ContainerID.kEdsDataID_Acts_mode, (uint)NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_FTP);
            SetNewData(ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Mode, new ActsModeContainer(NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_FTP));
        }

        /// <summary>
        /// A deep copy that keeps the source's Id and Version.
        /// </summary>
        public ActsBox(ActsBox inSource) : this()
        {
            // this() has already run at this point, giving a fresh Guid and the default version;
            // both are overwritten here so the copy keeps the source's identity.
            Id = inSource.Id;
            Version = inSource.Version;
            CopyFrom(inSource);
        }

        /// <summary>
        /// Each construction draws a new Guid, including the one inside the copy constructor before
        /// it is replaced.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        public int Version { get; set; } = VERSION_ACTSBOX;

        public string Anme
        {
            // A missing or null string reads as "", so callers can compare without null checks.
            get => GetStringData(ContainerID.kEdsDataID_Acts_anme) ?? "";
            set => SetNewData(ContainerID.kEdsDataID_Acts_anme, value ?? "");
        }

        /// <summary>
        /// An empty name is shown as the no-name resource text wrapped in parentheses; any other
        /// name is shown as is.
        /// </summary>
        public string Anme_ForDisp { get => Anme.Equals("") ? "(" + Resources.COMMON_Picker_Setting_NoName + ")" : Anme; }

        /// <summary>
        /// Changing the mode gives the site a new, empty container of that mode.
        /// </summary>
        public NETWORK_COMMUNICATION_MODE_N Mode
        {
            // The stored word is cast without a range check, so an unknown value comes back as an
            // undefined enum value.
            get => (NETWORK_COMMUNICATION_MODE_N)GetUInt32Data(ContainerID.kEdsDataID_Acts_mode);
            set
            {
                // The comparison must read the old mode, so it comes before the write below.
                // Setting the same mode again keeps the current container and its settings.
                if (value != Mode)
                {
                    CurrentActsModeContainer = new ActsModeContainer(value);
                }
                SetNewData(ContainerID.kEdsDataID_Acts_mode, (uint)value);
            }
        }

        /// <summary>
        /// The sub-container that holds the mode's settings; browser remote has none.
        /// </summary>
        public ContainerID SubContainerId
        {
            get
            {
                // Any mode other than the three listed, browser remote included, gives 0 cast to
                // ContainerID; callers can test for 0 to mean no sub-container.
                switch (Mode)
                {
                    case NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_FTP:
                        return ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Ftst;
                    case NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_PTP_PC:
                        return ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Pcst;
                    case NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_PTP_MOBILE:
                        return ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Spst;
                    default:
                        return 0;
                }
            }
        }

        public ActsModeContainer CurrentActsModeContainer
        {
            // The cast throws if the stored data deserializes to another type.
            get => (ActsModeContainer)GetDeserializedData(ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Mode, typeof(ActsModeContainer));
            set => SetNewData(ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Mode, value);
        }

        /// <summary>
        /// With inRaw false, passwords are masked and the extra raw rows are left out. With true,
        /// real passwords and the ftop, fpop, fpss and fsfs rows are added, for comparison rather
        /// than display.
        /// </summary>
        internal List<(string, string)> Items(bool inRaw = false)
        {
            var items = new List<(string, string)>
            {
                (BoxText.Section(Resources.NetworkSettingActs_Label_ActsSetting), ""),
                ("  " + Resources.Box_Label_Anme, Anme),
                ("  " + Resources.Box_Label_Mode, NetworkCommunication.ModeString(Mode)),
            };
            // Only FTP sites list their server rows; PC, mobile and browser-remote sites show just
            // the section, name and mode.
            if (Mode == NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_FTP && CurrentActsModeContainer != null)
            {
                items.AddRange(CurrentActsModeContainer.Items(inRaw));
            }
            return items;
        }

        /// <summary>
        /// Description, DescriptionTag and DescriptionData all use the masked rows, since Items()
        /// defaults inRaw to false.
        /// </summary>
        public override string Description { get => ToString(Items()); }

        public string DescriptionTag { get => BoxText.Tags(Items()); }

        public string DescriptionData { get => BoxText.Values(Items()); }

        public static bool IsMatchBox(ActsBox inBox1, ActsBox inBox2)
        {
            // Compares the raw renderings, so unmasked passwords and the extra raw rows count,
            // while Id and Version do not. A null on either side gives false, even when both are
            // null. Two non-FTP sites with the same name and mode match whatever their host data.
            return inBox1 != null && inBox2 != null && inBox1.ToString(inBox1.Items(true)) == inBox2.ToString(inBox2.Items(true));
        }
    }

    /// <summary>
    /// The settings of one communication mode: FTP (Ftfs/Fsfs/Sffs), PC (Pchi), mobile (Smhi/Simg);
    /// browser remote keeps nothing.
    /// </summary>
    public class ActsModeContainer : AbsBox
    {
        /// <summary>
        /// Set only in the constructor and read only by boxType.
        /// </summary>
        private NETWORK_COMMUNICATION_MODE_N mode;

        protected override string boxType => mode == NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_BROWSERREMOTE ? "BROWSER_REMOTE" : "MODE";

        /// <summary>
        /// The parameterless form builds the FTP layout.
        /// </summary>
        public ActsModeContainer() : this(NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_FTP)
        {
        }

        public ActsModeContainer(NETWORK_COMMUNICATION_MODE_N inMode)
        {
            mode = inMode;
            // Browser remote and any unlisted mode fall through with no entries, which leaves the
            // container empty.
            switch (inMode)
            {
                case NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_FTP:
                    // The FTP layout holds the protocol choice plus all three server boxes, so
                    // Ftfs, Fsfs and Sffs are present whichever protocol is chosen later.
                    SetNewData(ContainerID.kEdsDataID_Ftst_ftpm, (uint)NETWORK_FTPS_MODE_N.NETWORK_FTPS_MODE_FTP);
                    SetNewData(ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Ftst_Ftfs, new FtfsBox());
                    SetNewData(ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Ftst_Fsfs, new FsfsBox());
                    SetNewData(ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Ftst_Sffs, new SffsBox());
                    break;
                case NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_PTP_PC:
                    SetNewData(ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Pcst_Pchi, new PchiBox());
                    break;
                case NETWORK_COMMUNICATION_MODE_N.NETWORK_COMMUNICATION_MODE_PTP_MOBILE:
                    SetNewData(ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Spst_Smhi, new SmhiBox());
                    SetNewData(ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Spst_Simg, new SimgBox());
                    break;
            }
        }

        public NETWORK_FTPS_MODE_N Ftpm
        {
            get => (NETWORK_FTPS_MODE_N)GetUInt32Data(ContainerID.kEdsDataID_Ftst_ftpm);
            set => SetNewData(ContainerID.kEdsDataID_Ftst_ftpm, (uint)value);
        }

        public FtfsBox Ftfs
        {
            get => (FtfsBox)GetDeserializedData(ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Ftst_Ftfs, typeof(FtfsBox));
            set => SetNewData(ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Ftst_Ftfs, value);
        }

        public FsfsBox Fsfs
        {
            get => (FsfsBox)GetDeserializedData(ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Ftst_Fsfs, typeof(FsfsBox));
            set => SetNewData(ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Ftst_Fsfs, value);
        }

        public SffsBox Sffs
        {
            get => (SffsBox)GetDeserializedData(ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Ftst_Sffs, typeof(SffsBox));
            set => SetNewData(ContainerID.kEdsContainerID_Root_Data_Nset_Acts_Ftst_Sffs, value);
        }

        internal List<(string, string)> Items(bool inRaw)
        {
            // A container without an Ftfs box, as the non-FTP layouts are built, yields no rows.
            if (Ftfs == null)
            {
                return new List<(string, string)>();
            }
            var items = new List<(string, string)>
            {
                ("  " + Resources.Box_Label_Ftpm, FtpMode.FtpsModeString(Ftpm)),
                ("  " + Resources.Box_Label_Ftsn, Ftfs.Ftsn),
                ("  " + Resources.Box_Label_Ftsp, Ftfs.Ftsp),
            };
            // SFTP takes its user and password from Sffs and has no transfer-mode row; FTP and
            // FTPS take them from Ftfs and add passive or active mode.
            if (Ftpm == NETWORK_FTPS_MODE_N.NETWORK_FTPS_MODE_SFTP)
            {
                items.Add(("  " + Resources.Box_Label_Ftun, Sffs.Sfun));
                // The mask keeps the length, so "abc1" shows as "****".
                items.Add(("  " + Resources.Box_Label_Ftup, inRaw ? Sffs.Sfpw : new string('*', Sffs.Sfpw.Length)));
            }
            else
            {
                items.Add(("  " + Resources.Box_Label_Ftun, Ftfs.Ftun));
                items.Add(("  " + Resources.Box_Label_Ftup, inRaw ? Ftfs.Ftup : new string('*', Ftfs.Ftup.Length)));
                items.Add(("  " + Resources.Box_Label_Fttm, PassiveMode.PassiveModeString(Ftfs.Fttm)));
            }
            items.Add(("  " + Resources.Box_Label_Ftfp, Ftfs.Ftfp));
            // These rows use fixed lower-case tags rather than resources and cover fields that are
            // not displayed. fpss renders as the proxy setting, a space, then host:port, and fsfs
            // as trust, a space, then data protection.
            if (inRaw)
            {
                items.Add(("ftop", Ftfs.Ftop.ToString()));
                items.Add(("fpop", Ftfs.Fpop.ToString()));
                items.Add(("fpss", Ftfs.Fpss + " " + Ftfs.Fpsn + ":" + Ftfs.Fpsp));
                items.Add(("fsfs", Fsfs.Fsts + " " + Fsfs.Fsdc));
            }
            return items;
        }
    }

    /// <summary>
    /// FTP server setting: server, user, password, folder, port, transfer and proxy options.
    /// </summary>
    public class FtfsBox : AbsBox
    {
        protected override string boxType => "FTFS";

        public FtfsBox()
        {
            // The server and proxy addresses start as four zero bytes. No accessors for them exist
            // in this class.
            SetNewData(ContainerID.kEdsDataID_Ftfs_ftad, new byte[4]);
            SetNewData(ContainerID.kEdsDataID_Ftfs_ftsn, "");
            SetNewData(ContainerID.kEdsDataID_Ftfs_ftun, "");
            SetNewData(ContainerID.kEdsDataID_Ftfs_ftup, "");
            SetNewData(ContainerID.kEdsDataID_Ftfs_ftfp, "");
            SetNewData(ContainerID.kEdsDataID_Ftfs_fpop, (uint)NETWORK_FTP_PATH_OPTION_N.NETWORK_FTP_PATH_OPTION_OFF);
            SetNewData(ContainerID.kEdsDataID_Ftfs_fttm, (uint)NETWORK_FTP_MODE_N.NETWORK_FTP_MODE_PASSIVE);
            SetNewData(ContainerID.kEdsDataID_Ftfs_ftop, (uint)NETWORK_FTP_OPTION_N.NETWORK_FTP_OPTION_OFF);
            // The port is stored as text, not as a number, and defaults to "21".
            SetNewData(ContainerID.kEdsDataID_Ftfs_ftsp, "21");
            SetNewData(ContainerID.kEdsDataID_Ftfs_fpss, (uint)NETWORK_PROXY_SERVER_N.NETWORK_PROXY_SERVER_NO_USE);
            SetNewData(ContainerID.kEdsDataID_Ftfs_fpsa, new byte[4]);
            SetNewData(ContainerID.kEdsDataID_Ftfs_fpsn, "");
            SetNewData(ContainerID.kEdsDataID_Ftfs_fpsp, "");
        }

        /// <summary>
        /// Each string accessor turns null into "" both when reading and when writing.
        /// </summary>
        public string Ftsn { get => GetString(ContainerID.kEdsDataID_Ftfs_ftsn); set => SetNewData(ContainerID.kEdsDataID_Ftfs_ftsn, value ?? ""); }

        public string Ftun { get => GetString(ContainerID.kEdsDataID_Ftfs_ftun); set => SetNewData(ContainerID.kEdsDataID_Ftfs_ftun, value ?? ""); }

        public string Ftup { get => GetString(ContainerID.kEdsDataID_Ftfs_ftup); set => SetNewData(ContainerID.kEdsDataID_Ftfs_ftup, value ?? ""); }

        public string Ftfp { get => GetString(ContainerID.kEdsDataID_Ftfs_ftfp); set => SetNewData(ContainerID.kEdsDataID_Ftfs_ftfp, value ?? ""); }

        public string Ftsp { get => GetString(ContainerID.kEdsDataID_Ftfs_ftsp); set => SetNewData(ContainerID.kEdsDataID_Ftfs_ftsp, value ?? ""); }

        public string Fpsn { get => GetString(ContainerID.kEdsDataID_Ftfs_fpsn); set => SetNewData(ContainerID.kEdsDataID_Ftfs_fpsn, value ?? ""); }

        public string Fpsp { get => GetString(ContainerID.kEdsDataID_Ftfs_fpsp); set => SetNewData(ContainerID.kEdsDataID_Ftfs_fpsp, value ?? ""); }

        public NETWORK_FTP_PATH_OPTION_N Fpop
        {
            get => (NETWORK_FTP_PATH_OPTION_N)GetUInt32Data(ContainerID.kEdsDataID_Ftfs_fpop);
            set => SetNewData(ContainerID.kEdsDataID_Ftfs_fpop, (uint)value);
        }

        public NETWORK_FTP_MODE_N Fttm
        {
            get => (NETWORK_FTP_MODE_N)GetUInt32Data(ContainerID.kEdsDataID_Ftfs_fttm);
            set => SetNewData(ContainerID.kEdsDataID_Ftfs_fttm, (uint)value);
        }

        public NETWORK_FTP_OPTION_N Ftop
        {
            get => (NETWORK_FTP_OPTION_N)GetUInt32Data(ContainerID.kEdsDataID_Ftfs_ftop);
            set => SetNewData(ContainerID.kEdsDataID_Ftfs_ftop, (uint)value);
        }

        public NETWORK_PROXY_SERVER_N Fpss
        {
            get => (NETWORK_PROXY_SERVER_N)GetUInt32Data(ContainerID.kEdsDataID_Ftfs_fpss);
            set => SetNewData(ContainerID.kEdsDataID_Ftfs_fpss, (uint)value);
        }

        private string GetString(ContainerID inId) => GetStringData(inId) ?? "";
    }

    /// <summary>
    /// FTPS setting: certificate trust and data channel protection.
    /// </summary>
    public class FsfsBox : AbsBox
    {
        protected override string boxType => "FSFS";

        public FsfsBox()
        {
            // By default the certificate is not trusted and the data channel is plain.
            SetNewData(ContainerID.kEdsDataID_Fsfs_fsts, (uint)NETWORK_FTPS_TRUST_N.NETWORK_FTPS_TRUST_FALSE);
            SetNewData(ContainerID.kEdsDataID_Fsfs_fsdc, (uint)NETWORK_FTPS_DATA_N.NETWORK_FTPS_DATA_PLAIN);
        }

        public NETWORK_FTPS_TRUST_N Fsts
        {
            get => (NETWORK_FTPS_TRUST_N)GetUInt32Data(ContainerID.kEdsDataID_Fsfs_fsts);
            set => SetNewData(ContainerID.kEdsDataID_Fsfs_fsts, (uint)value);
        }

        public NETWORK_FTPS_DATA_N Fsdc
        {
            get => (NETWORK_FTPS_DATA_N)GetUInt32Data(ContainerID.kEdsDataID_Fsfs_fsdc);
            set => SetNewData(ContainerID.kEdsDataID_Fsfs_fsdc, (uint)value);
        }
    }

    /// <summary>
    /// SFTP setting: user name and password.
    /// </summary>
    public class SffsBox : AbsBox
    {
        protected override string boxType => "SFFS";

        public SffsBox()
        {
            // The SSH version is written here, but no accessor exposes it.
            SetNewData(ContainerID.kEdsDataID_Sffs_sfvr, (uint)NETWORK_SFTP_SSH_VERSION_N.NETWORK_SFTP_SSH_VERSION_2);
            SetNewData(ContainerID.kEdsDataID_Sffs_sfun, "");
            SetNewData(ContainerID.kEdsDataID_Sffs_sfpw, "");
        }

        public string Sfun { get => GetStringData(ContainerID.kEdsDataID_Sffs_sfun) ?? ""; set => SetNewData(ContainerID.kEdsDataID_Sffs_sfun, value ?? ""); }

        public string Sfpw { get => GetStringData(ContainerID.kEdsDataID_Sffs_sfpw) ?? ""; set => SetNewData(ContainerID.kEdsDataID_Sffs_sfpw, value ?? ""); }
    }

    /// <summary>
    /// PC connection host of the PC mode.
    /// </summary>
    public class PchiBox : AbsBox
    {
        protected override string boxType => "PCHI";

        public PchiBox()
        {
            // The identifier and address start as empty byte arrays and the name as "". Nothing in
            // this class reads them back.
            SetNewData(ContainerID.kEdsDataID_Pchi_uuid, new byte[0]);
            SetNewData(ContainerID.kEdsDataID_Pchi_fdnm, "");
            SetNewData(ContainerID.kEdsDataID_Pchi_dmad, new byte[0]);
        }
    }

    /// <summary>
    /// Mobile host of the mobile mode.
    /// </summary>
    public class SmhiBox : AbsBox
    {
        protected override string boxType => "SMHI";

        public SmhiBox()
        {
            SetNewData(ContainerID.kEdsDataID_Smhi_suid, new byte[0]);
            SetNewData(ContainerID.kEdsDataID_Smhi_sfnm, "");
            SetNewData(ContainerID.kEdsDataID_Smhi_sdma, new byte[0]);
        }
    }

    /// <summary>
    /// Image browsing options of the mobile mode.
    /// </summary>
    public class SimgBox : AbsBox
    {
        protected override string boxType => "SIMG";

        public SimgBox()
        {
            SetNewData(ContainerID.kEdsDataID_Simg_swim, 0u);
            // The 0ul suffix stores this entry as a 64-bit value while the others are 32-bit,
            // because the literal's type picks the SetNewData overload.
            SetNewData(ContainerID.kEdsDataID_Simg_days, 0ul);
            SetNewData(ContainerID.kEdsDataID_Simg_rtng, 0u);
            SetNewData(ContainerID.kEdsDataID_Simg_hsim, 0u);
            SetNewData(ContainerID.kEdsDataID_Simg_heim, 0u);
        }
    }

    /// <summary>
    /// Printer host of a print site.
    /// </summary>
    public class PrhiBox : AbsBox
    {
        protected override string boxType => "PRHI";

        public PrhiBox()
        {
            SetNewData(ContainerID.kEdsDataID_Prhi_puid, new byte[0]);
            SetNewData(ContainerID.kEdsDataID_Prhi_pfnm, "");
            SetNewData(ContainerID.kEdsDataID_Prhi_pdma, new byte[0]);
        }
    }

    /// <summary>
    /// Host of an auto-send site.
    /// </summary>
    public class PahiBox : AbsBox
    {
        protected override string boxType => "PAHI";

        public PahiBox()
        {
            SetNewData(ContainerID.kEdsDataID_Pahi_auid, new byte[0]);
            SetNewData(ContainerID.kEdsDataID_Pahi_afnm, "");
            SetNewData(ContainerID.kEdsDataID_Pahi_adma, new byte[0]);
        }
    }

    /// <summary>
    /// Streaming options of a streaming site.
    /// </summary>
    public class IsifBox : AbsBox
    {
        protected override string boxType => "ISIF";

        public IsifBox()
        {
            // Every numeric option starts at 0 and dipa as an empty byte array.
            SetNewData(ContainerID.kEdsDataID_Isif_fmat, 0u);
            SetNewData(ContainerID.kEdsDataID_Isif_btrt, 0u);
            SetNewData(ContainerID.kEdsDataID_Isif_rslt, 0u);
            SetNewData(ContainerID.kEdsDataID_Isif_achn, 0u);
            SetNewData(ContainerID.kEdsDataID_Isif_ispr, 0u);
            SetNewData(ContainerID.kEdsDataID_Isif_dipa, new byte[0]);
            SetNewData(ContainerID.kEdsDataID_Isif_dpno, 0u);
            SetNewData(ContainerID.kEdsDataID_Isif_fecp, 0u);
            SetNewData(ContainerID.kEdsDataID_Isif_fitv, 0u);
        }
    }
}
