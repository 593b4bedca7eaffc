/*
 * Backs a settings screen for the FTP, FTPS and SFTP transfer options of one ActsBox record from
 * DataManager's ActsBox store. The constructor builds a working ActsBox from the selected record.
 * It fills fixed option lists, picks the item matching each stored value, and loads the text
 * entries from the record. Text entries reach the record only through the CheckAndSet methods,
 * which also set the flags behind the *InvalidMsg properties. CheckData runs all of them and
 * judges the results by the chosen mode, and Save hands the record to the store. Passwords loaded
 * from an existing record are blanked once, at the first other change after blanking has been
 * enabled.
 */
using ENST;
using System.Collections.Generic;
using static DotnetEdsNIFParse.NIFParseWrap;
using System.ComponentModel;
using static System.Net.Mime.MediaTypeNames;
using System.Security.Cryptography;

namespace ENST.FTPSetting
{
    /// <summary>
    /// Raises PropertyChanged for each value it changes so a bound view can refresh. The Reset
    /// methods and the pickers change values through the public properties, so those notifications
    /// and the password blanking in InvalidateInheritedPasswords happen along the way.
    /// </summary>
    class FtpSettingViewModel : INotifyPropertyChanged
    {

        /// <summary>
        /// Stays false until EnableInheritedPasswordInvalidation is called, so no edit before that
        /// point ever blanks a loaded password.
        /// </summary>
        private bool isPasswordInvalidationEnabled;
        /// <summary>
        /// True only when an existing record, not a new one, was opened with a non-empty Ftup. It
        /// is cleared for good the first time InvalidateInheritedPasswords acts on it.
        /// </summary>
        private bool hasInheritedFtpPassword;
        /// <summary>
        /// Same rule as hasInheritedFtpPassword, based on the record's Sfpw.
        /// </summary>
        private bool hasInheritedSftpPassword;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Propertyを変更した際に呼びださされるAPI
        /// </summary>
        protected void NotifyPropertyChanged(string inName)
        {
            PropertyChangedEventArgs e = new PropertyChangedEventArgs(inName);
            // The null check skips raising the event when nothing has subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        /// <summary>
        /// Working record that every picker setter and CheckAndSet method writes into. Save passes
        /// it to the store as it stands.
        /// </summary>
        ActsBox acts;
        /// <summary>
        /// Taken from the DataManager singleton when the view model is created. Its SelectedData
        /// decides whether an existing record is edited or a fresh one is started.
        /// </summary>
        IDataStore<ActsBox> actsBoxDataStore = DataManager.Instance.ActsBoxDataStore;
        /// <summary>
        /// True while Initialize runs, so setters called while loading stored values can't blank
        /// passwords. It is set to false at the end of Initialize.
        /// </summary>
        private bool isInitializing = true;

        public FtpSettingViewModel()
        {
            // Initialize runs only from here. It reads the DataManager and PageManager singletons,
            // so both must be set up before this view model is constructed.
            Initialize();
        }

        private void Initialize()
        {
            // With a selected record, the working ActsBox is built from it. Otherwise a new
            // ActsBox starts with whatever its parameterless constructor gives.
            if (actsBoxDataStore.SelectedData != null)
            {
                acts = new ActsBox(actsBoxDataStore.SelectedData);
            }
            else
            {
                acts = new ActsBox();
            }

            // The option lists must exist before InitializeSelectedItem, which searches them and
            // falls back to their first items, so the order of the Add calls sets each default.
            ftpmList = new List<FtpMode>();
            // Order matters here: when the stored Ftpm matches none of the three modes, this first
            // FTPS item becomes the selection.
            ftpmList.Add(new FtpMode(ENST.NESDKWrap.NESDK_SEARCH_VALUE_NETWORK_FTPS_MODE_FTPS));
            ftpmList.Add(new FtpMode(ENST.NESDKWrap.NESDK_SEARCH_VALUE_NETWORK_FTPS_MODE_SFTP));
            ftpmList.Add(new FtpMode(ENST.NESDKWrap.NESDK_SEARCH_VALUE_NETWORK_FTPS_MODE_NOT));

            // Active is listed first, so it is the fallback for an unknown Fttm.
            fttmList = new List<PassiveMode>();
            fttmList.Add(new PassiveMode(ENST.NESDKWrap.NESDK_SEARCH_VALUE_NETWORK_FTP_MODE_ACTIVE));
            fttmList.Add(new PassiveMode(ENST.NESDKWrap.NESDK_SEARCH_VALUE_NETWORK_FTP_MODE_PASSIVE));

            ftopList = new List<FtpOption>();
            ftopList.Add(new FtpOption(ENST.NESDKWrap.NESDK_SEARCH_VALUE_NETWORK_FTP_OPT_ONLINE));
            ftopList.Add(new FtpOption(ENST.NESDKWrap.NESDK_SEARCH_VALUE_NETWORK_FTP_OPT_OFFLINERECORD));

            fpopList = new List<PathOption>();
            fpopList.Add(new PathOption(ENST.NESDKWrap.NESDK_SEARCH_VALUE_NETWORK_FTP_POP_BASEONLY));
            fpopList.Add(new PathOption(ENST.NESDKWrap.NESDK_SEARCH_VALUE_NETWORK_FTP_POP_DOWNLOAD));

            // The no-proxy item comes first and is the fallback for an unknown Fpss.
            fpssList = new List<ProxyOption>();
            fpssList.Add(new ProxyOption(ENST.NESDKWrap.NESDK_SEARCH_VALUE_NETWORK_PROXY_SERVER_NOT));
            fpssList.Add(new ProxyOption(ENST.NESDKWrap.NESDK_SEARCH_VALUE_NETWORK_PROXY_SERVER_YES));

            loginMethodList = new List<CommonPickerListName>();
            // Index 0 is the anonymous method and index 1 is login and password.
            // InitializeLoginMethod picks by these positions, so the order must stay as built.
            loginMethodList.Add(new CommonPickerListName(ENST.Resources.FTPSetting_Choice_Annonymous));
            loginMethodList.Add(new CommonPickerListName(ENST.Resources.FTPSetting_Choice_LoginPassword));

            fstsList = new List<FtpsTrust>();
            fstsList.Add(new FtpsTrust(ENST.NESDKWrap.NESDK_SEARCH_VALUE_NETWORK_FTPS_TRUST_WITH));
            fstsList.Add(new FtpsTrust(ENST.NESDKWrap.NESDK_SEARCH_VALUE_NETWORK_FTPS_TRUST_WITHOUT));

            // Every message flag starts valid, so every *InvalidMsg property is empty until a
            // check fails.
            InitializeInvalidMsgFlag();
            InitializeSelectedItem();
            // The entry setters call InvalidateInheritedPasswords like the picker setters do. That
            // call returns at once here because isInitializing is still true.
            InitializeEntry();
            // Computed from the record after loading, so the flag reflects the stored password and
            // not an edit. A new record never counts as inherited, whatever its password holds.
            hasInheritedFtpPassword = !PageManager.Instance.IsActsSettingNew
                && !string.IsNullOrEmpty(acts?.CurrentActsModeContainer?.Ftfs?.Ftup);
            hasInheritedSftpPassword = !PageManager.Instance.IsActsSettingNew
                && !string.IsNullOrEmpty(acts?.CurrentActsModeContainer?.Sffs?.Sfpw);
            // From here on, setters may blank inherited passwords, but only once
            // EnableInheritedPasswordInvalidation has also been called.
            isInitializing = false;
        }
        private void InitializeInvalidMsgFlag()
        {
            isValidSFTPUserName = true;
            // The password flags are ENSTError objects rather than bools because a password can
            // fail in two ways that show different messages.
            isValidSFTPUserPass.ErrorCode = ENSTError.ERROR_CODE.ENST_ERROR_OK;
            isValidFTPServerName = true;
            isValidFTPServerPort = true;
            isValidFTPFolderPath = true;
            isValidFTPUserName = true;
            isValidFTPUserPass.ErrorCode = ENSTError.ERROR_CODE.ENST_ERROR_OK;
            isValidFTPProxyServerName = true;
            isValidFTPProxyServerPort = true;
        }

        private void InitializeEntry()
        {
            // Assigning through the public properties raises PropertyChanged for each entry.
            // Nothing is written back to the record, since these values came from it.
            InputFTPServerName = acts.CurrentActsModeContainer.Ftfs.Ftsn;
            InputFtpUserName = acts.CurrentActsModeContainer.Ftfs.Ftun;
            InputFtpUserPass = acts.CurrentActsModeContainer.Ftfs.Ftup;
            InputFtpFolderPath = acts.CurrentActsModeContainer.Ftfs.Ftfp;
            InputFTPServerPort = acts.CurrentActsModeContainer.Ftfs.Ftsp;
            InputFTPProxyServerName = acts.CurrentActsModeContainer.Ftfs.Fpsn;
            InputFTPProxyServerPort = acts.CurrentActsModeContainer.Ftfs.Fpsp;
            InputSFTPUserName = acts.CurrentActsModeContainer.Sffs.Sfun;
            InputSFTPUserPassword = acts.CurrentActsModeContainer.Sffs.Sfpw;
        }

        /// <summary>
        /// Each picker is set through its public property, which also writes the chosen Value back
        /// into the record. When a stored value matched no item, the record ends up holding the
        /// fallback item's value instead.
        /// </summary>
        private void InitializeSelectedItem()
        {
            InitializeFtpsMode();
            InitializePassiveMode();
            InitializeFtpOption();
            InitializePathOption();
            InitializeProxyOption();
            InitializeLoginMethod();
            InitializeFtpsTrust();
            InitializeFtpsCipher();
        }

        private void InitializeFtpsMode()
        {
            // Linear search for the item whose Value equals the stored Ftpm. The break keeps the
            // first match.
            FtpMode selFtpm = null;
            foreach (FtpMode item in ftpmList)
            {
                if (item.Value == acts.CurrentActsModeContainer.Ftpm)
                {
                    selFtpm = item;
                    break;
                }
            }
            // No match falls back to the first list item, the FTPS mode.
            if (selFtpm == null)
            {
                selFtpm = ftpmList[0];
            }
            SelectedFtpm = selFtpm;
        }

        private void InitializePassiveMode()
        {
            PassiveMode selFttm = null;
            foreach (PassiveMode item in fttmList)
            {
                // Compares with Ftfs.Fttm in the record, not with a top-level field as the mode
                // search does.
                if (item.Value == acts.CurrentActsModeContainer.Ftfs.Fttm)
                {
                    selFttm = item;
                    break;
                }
            }
            if (selFttm == null)
            {
                selFttm = fttmList[0];
            }
            SelectedFttm = selFttm;
        }

        private void InitializeFtpOption()
        {
            FtpOption selFtop = null;
            foreach (FtpOption item in ftopList)
            {
                if (item.Value == acts.CurrentActsModeContainer.Ftfs.Ftop)
                {
                    selFtop = item;
                    break;
                }
            }
            if (selFtop == null)
            {
                // Fallback is the first item, the online option.
                selFtop = ftopList[0];
            }
            SelectedFtop = selFtop;
        }

        private void InitializePathOption()
        {
            PathOption selFpop = null;
            foreach (PathOption item in fpopList)
            {
                if (item.Value == acts.CurrentActsModeContainer.Ftfs.Fpop)
                {
                    selFpop = item;
                    break;
                }
            }
            if (selFpop == null)
            {
                // Fallback is the first item, the BASEONLY value.
                selFpop = fpopList[0];
            }
            SelectedFpop = selFpop;
        }

        private void InitializeProxyOption()
        {
            ProxyOption selFpss = null;
            foreach (ProxyOption item in fpssList)
            {
                if (item.Value == acts.CurrentActsModeContainer.Ftfs.Fpss)
                {
                    selFpss = item;
                    break;
                }
            }
            if (selFpss == null)
            {
                // Fallback is the first item, meaning no proxy.
                selFpss = fpssList[0];
            }
            SelectedFpss = selFpss;
        }

        private void InitializeLoginMethod()
        {
            // Only an exact, case-sensitive match of the stored Ftun with the word anonymous
            // selects the anonymous method. Any other name, including an empty one, selects login
            // and password.
            if (acts.CurrentActsModeContainer.Ftfs.Ftun.Equals("anonymous"))
            {
                SelectedLoginMethod = LoginMethodList[0];
            }
            else
            {
                SelectedLoginMethod = LoginMethodList[1];
            }
        }

        private void InitializeFtpsTrust()
        {
            FtpsTrust selFsts = null;
            foreach (FtpsTrust item in fstsList)
            {
                // Unlike the FTP options, this reads from Fsfs in the record.
                if (item.Value == acts.CurrentActsModeContainer.Fsfs.Fsts)
                {
                    selFsts = item;
                    break;
                }
            }
            if (selFsts == null)
            {
                // Fallback is the first item, the TRUST_WITH value.
                selFsts = fstsList[0];
            }
            SelectedFsts = selFsts;
        }

        /// <summary>
        /// The cipher starts at the value Fsdc holds.
        /// </summary>
        private void InitializeFtpsCipher()
        {
            // Wraps the stored value in a new FtpsCipher instead of searching a list. The setter
            // accepts it because nothing is selected yet, and writes the same value back into
            // Fsdc.
            SelectedFsdc = new FtpsCipher(acts.CurrentActsModeContainer.Fsfs.Fsdc);
        }

        private ActsBox _PrimarySelectedItem = null;
        /// <summary>
        /// Setting it raises notifications for both itself and SecondaryItems. Nothing else in this
        /// class reads it.
        /// </summary>
        public ActsBox PrimarySelectedItem
        {
            get => _PrimarySelectedItem;
            set
            {
                _PrimarySelectedItem = value;
                NotifyPropertyChanged("PrimarySelectedItem");
                NotifyPropertyChanged("SecondaryItems");
            }
        }

        /// <summary>
        /// The store's Remove takes no argument, so the store decides which record is removed, not
        /// the working copy in acts.
        /// </summary>
        public void Delete()
        {
            actsBoxDataStore.Remove();
        }

        /// <summary>
        /// Sends acts as it stands. An entry reaches it only after passing its own CheckAndSet
        /// method, either directly or through CheckData.
        /// </summary>
        public void Save()
        {

            actsBoxDataStore.Save(acts);
        }

        public void Cancel()
        {

        }

        List<FtpMode> ftpmList;
        public List<FtpMode> FtpmList
        {
            get => ftpmList;
        }

        FtpMode _SelectedFtpm;
        /// <summary>
        /// Unlike the other pickers, this setter takes every assignment, even the current item, so
        /// each one runs InvalidateInheritedPasswords and raises a notification.
        /// </summary>
        public FtpMode SelectedFtpm
        {
            get
            {
                return _SelectedFtpm;
            }
            set
            {
                _SelectedFtpm = value;
                // Runs before the record changes. The order doesn't alter the result, because
                // InvalidateInheritedPasswords touches only the password fields and their
                // messages.
                InvalidateInheritedPasswords();
                if (acts.CurrentActsModeContainer != null)
                {
                    acts.CurrentActsModeContainer.Ftpm = value.Value;
                }
                NotifyPropertyChanged("SelectedFtpm");
            }
        }

        List<PassiveMode> fttmList;
        public List<PassiveMode> FttmList
        {
            get => fttmList;
        }

        PassiveMode _SelectedFttm;
        /// <summary>
        /// Ignores null and the item already held. With no CurrentActsModeContainer the choice is
        /// dropped entirely and the old selection stays.
        /// </summary>
        public PassiveMode SelectedFttm
        {
            get
            {
                return _SelectedFttm;
            }
            set
            {
                if (value != null && value != SelectedFttm)
                {
                    if (acts.CurrentActsModeContainer != null)
                    {
                        // Blanking happens only on a real change, so choosing the same item again
                        // keeps inherited passwords.
                        InvalidateInheritedPasswords();
                        _SelectedFttm = value;
                        acts.CurrentActsModeContainer.Ftfs.Fttm = value.Value;
                        NotifyPropertyChanged("SelectedFttm");
                    }
                }
            }
        }

        List<FtpOption> ftopList;
        public List<FtpOption> FtopList
        {
            get => ftopList;
        }

        FtpOption _SelectedFtop;
        /// <summary>
        /// Same guards and order as SelectedFttm, writing Ftfs.Ftop.
        /// </summary>
        public FtpOption SelectedFtop
        {
            get
            {
                return _SelectedFtop;
            }
            set
            {
                if (value != null && value != SelectedFtop)
                {
                    if (acts.CurrentActsModeContainer != null)
                    {
                        InvalidateInheritedPasswords();
                        _SelectedFtop = value;
                        acts.CurrentActsModeContainer.Ftfs.Ftop = value.Value;
                        NotifyPropertyChanged("SelectedFtop");
                    }
                }
            }
        }

        List<PathOption> fpopList;
        public List<PathOption> FpopList
        {
            get => fpopList;
        }

        PathOption _SelectedFpop;
        /// <summary>
        /// Same guards and order as SelectedFttm, writing Ftfs.Fpop.
        /// </summary>
        public PathOption SelectedFpop
        {
            get
            {
                return _SelectedFpop;
            }
            set
            {
                if (value != null && value != SelectedFpop)
                {
                    if (acts.CurrentActsModeContainer != null)
                    {
                        InvalidateInheritedPasswords();
                        _SelectedFpop = value;
                        acts.CurrentActsModeContainer.Ftfs.Fpop = value.Value;
                        NotifyPropertyChanged("SelectedFpop");
                    }
                }
            }
        }

        List<ProxyOption> fpssList;
        public List<ProxyOption> FpssList
        {
            get => fpssList;
        }

        ProxyOption _SelectedFpss;
        /// <summary>
        /// Writes Ftfs.Fpss. CheckData reads this selection to decide whether the proxy entries
        /// must be valid, and ResetFTPProxySetting sets it back to the no-proxy item.
        /// </summary>
        public ProxyOption SelectedFpss
        {
            get
            {
                return _SelectedFpss;
            }
            set
            {
                if (value != null && value != SelectedFpss)
                {
                    if (acts.CurrentActsModeContainer != null)
                    {
                        InvalidateInheritedPasswords();
                        _SelectedFpss = value;
                        acts.CurrentActsModeContainer.Ftfs.Fpss = value.Value;
                        NotifyPropertyChanged("SelectedFpss");
                    }
                }
            }
        }


        List<CommonPickerListName> loginMethodList;
        public List<CommonPickerListName> LoginMethodList
        {
            get => loginMethodList;
        }

        CommonPickerListName _SelectedLoginMethod;
        /// <summary>
        /// No record field stores this choice. It is derived from Ftun at load and read only by
        /// CheckData and ResetFTPUserSetting. The setter raises no PropertyChanged.
        /// </summary>
        public CommonPickerListName SelectedLoginMethod
        {
            get
            {
                return _SelectedLoginMethod;
            }
            set
            {
                if (value != null && value != _SelectedLoginMethod)
                {
                    InvalidateInheritedPasswords();
                    _SelectedLoginMethod = value;
                }
            }
        }

        List<FtpsTrust> fstsList;
        public List<FtpsTrust> FstsList
        {
            get => fstsList;
        }

        FtpsTrust _SelectedFsts;
        /// <summary>
        /// Writes Fsfs.Fsts. ResetFTPSSetting selects the TRUST_WITH item through this setter.
        /// </summary>
        public FtpsTrust SelectedFsts
        {
            get
            {
                return _SelectedFsts;
            }
            set
            {
                if (value != null && value != _SelectedFsts)
                {
                    if (acts.CurrentActsModeContainer != null)
                    {
                        InvalidateInheritedPasswords();
                        _SelectedFsts = value;
                        acts.CurrentActsModeContainer.Fsfs.Fsts = value.Value;
                        NotifyPropertyChanged("SelectedFsts");
                    }
                }
            }
        }

        List<FtpsCipher> fsdcList;
        public List<FtpsCipher> FsdcList
        {
            get => fsdcList;
        }

        FtpsCipher _SelectedFsdc;
        /// <summary>
        /// Writes Fsfs.Fsdc. The guard skips only null and the item already held.
        /// </summary>
        public FtpsCipher SelectedFsdc
        {
            get
            {
                return _SelectedFsdc;
            }
            set
            {
                if (value != null && value != _SelectedFsdc)
                {
                    if (acts.CurrentActsModeContainer != null)
                    {
                        InvalidateInheritedPasswords();
                        _SelectedFsdc = value;
                        acts.CurrentActsModeContainer.Fsfs.Fsdc = value.Value;
                        NotifyPropertyChanged("SelectedFsdc");
                    }
                }
            }
        }

        string _inputFTPServerName = "";
        /// <summary>
        /// Like every entry setter except the two password ones, a non-null value first blanks any
        /// inherited password, with no check for unchanged text, and then replaces the entry. Null
        /// is ignored, and the record stays untouched until CheckAndSetFTPServerName.
        /// </summary>
        public string InputFTPServerName
        {
            get
            {
                return _inputFTPServerName;
            }
            set
            {
                if (value != null)
                {
                    InvalidateInheritedPasswords();
                    _inputFTPServerName = value;
                    NotifyPropertyChanged("InputFTPServerName");
                }
            }
        }

        string _inputFtpUserName = "";
        public string InputFtpUserName
        {
            get
            {
                return _inputFtpUserName;
            }
            set
            {
                if (value != null)
                {
                    InvalidateInheritedPasswords();
                    _inputFtpUserName = value;
                    NotifyPropertyChanged("InputFtpUserName");
                }
            }
        }

        string _inputFtpUserPass = "";
        /// <summary>
        /// The password setters skip InvalidateInheritedPasswords. While hasInheritedFtpPassword is
        /// still set, a later change to another field blanks this entry, including text typed here.
        /// </summary>
        public string InputFtpUserPass
        {
            get
            {
                return _inputFtpUserPass;
            }
            set
            {
                if (value != null)
                {
                    _inputFtpUserPass = value;
                    NotifyPropertyChanged("InputFtpUserPass");
                }
            }
        }

        string _inputFtpFolderPath = "";
        public string InputFtpFolderPath
        {
            get
            {
                return _inputFtpFolderPath;
            }
            set
            {
                if (value != null)
                {
                    InvalidateInheritedPasswords();
                    _inputFtpFolderPath = value;
                    NotifyPropertyChanged("InputFtpFolderPath");
                }
            }
        }

        string _inputFTPServerPort = "";
        /// <summary>
        /// Holds the port as text. ResetPortSetting and the port check also assign it, and each of
        /// those assignments runs InvalidateInheritedPasswords.
        /// </summary>
        public string InputFTPServerPort
        {
            get
            {
                return _inputFTPServerPort;
            }
            set
            {
                if (value != null)
                {
                    InvalidateInheritedPasswords();
                    _inputFTPServerPort = value;
                    NotifyPropertyChanged("InputFTPServerPort");
                }
            }
        }

        string _inputFtpProxyServerName = "";
        public string InputFTPProxyServerName
        {
            get
            {
                return _inputFtpProxyServerName;
            }
            set
            {
                if (value != null)
                {
                    InvalidateInheritedPasswords();
                    _inputFtpProxyServerName = value;
                    NotifyPropertyChanged("InputFTPProxyServerName");
                }
            }
        }

        string _inputFTPProxyServerPort = "";
        public string InputFTPProxyServerPort
        {
            get
            {
                return _inputFTPProxyServerPort;
            }
            set
            {
                if (value != null)
                {
                    InvalidateInheritedPasswords();
                    _inputFTPProxyServerPort = value;
                    NotifyPropertyChanged("InputFTPProxyServerPort");
                }
            }
        }

        string _inputSFTPUserName = "";
        public string InputSFTPUserName
        {
            get
            {
                return _inputSFTPUserName;
            }
            set
            {
                if (value != null)
                {
                    InvalidateInheritedPasswords();
                    _inputSFTPUserName = value;
                    NotifyPropertyChanged("InputSFTPUserName");
                }
            }
        }

        string _inputSFTPUserPassword = "";
        /// <summary>
        /// Same as InputFtpUserPass. The record's Sfpw changes only in CheckAndSetSFTPUserPass or
        /// InvalidateInheritedPasswords.
        /// </summary>
        public string InputSFTPUserPassword
        {
            get
            {
                return _inputSFTPUserPassword;
            }
            set
            {
                if (value != null)
                {
                    _inputSFTPUserPassword = value;
                    NotifyPropertyChanged("InputSFTPUserPassword");
                }
            }
        }

        //Invalid message flag   
        private bool isValidSFTPUserName;
        /// <summary>
        /// Starts at OK. The password checks overwrite its ErrorCode in place rather than replacing
        /// the object.
        /// </summary>
        private ENSTError isValidSFTPUserPass = new ENSTError(ENSTError.ERROR_CODE.ENST_ERROR_OK);

        /// <summary>
        /// Read by the matching *InvalidMsg getters and by CheckData. True means the last check
        /// passed or no check has run yet.
        /// </summary>
        private bool isValidFTPServerName;
        private bool isValidFTPServerPort;
        private bool isValidFTPFolderPath;
        private bool isValidFTPUserName;
        private ENSTError isValidFTPUserPass = new ENSTError(ENSTError.ERROR_CODE.ENST_ERROR_OK);
        private bool isValidFTPProxyServerName;
        private bool isValidFTPProxyServerPort;

        /// <summary>
        /// Valid only when the name passes CheckAsciiNormalStr and a container exists, and only
        /// then does Sfun take the entry. On failure the record keeps its earlier Sfun, which can
        /// then differ from the entry.
        /// </summary>
        public void CheckAndSetSFTPUserName()
        {
            if (NetworkCommonUtil.CheckAsciiNormalStr(_inputSFTPUserName) && (acts.CurrentActsModeContainer != null))
            {
                isValidSFTPUserName = true;
                acts.CurrentActsModeContainer.Sffs.Sfun = _inputSFTPUserName;
            }
            else
            {
                isValidSFTPUserName = false;
            }
            // Notifies the message property rather than the flag, because the view shows the
            // message.
            NotifyPropertyChanged("SFTPUserNameInvalidMsg");
        }

        /// <summary>
        /// Has three outcomes. Text that fails IsOneByteChar gives PASSWORD_TWOBYTE. Text passing
        /// CheckAsciiNormalStr with a container gives OK and is stored in Sfpw. Anything else gives
        /// COMMON_PARAMETER_CHECK_NG. The two-byte test runs first, so such text gets its own
        /// message even if it would fail the ASCII test too.
        /// </summary>
        public void CheckAndSetSFTPUserPass()
        {
            if (!NetworkCommonUtil.IsOneByteChar(_inputSFTPUserPassword))
            {
                isValidSFTPUserPass.ErrorCode = ENSTError.ERROR_CODE.ENST_ERROR_PASSWORD_TWOBYTE;
            }
            else if (NetworkCommonUtil.CheckAsciiNormalStr(_inputSFTPUserPassword) && (acts.CurrentActsModeContainer != null))
            {
                isValidSFTPUserPass.ErrorCode = ENSTError.ERROR_CODE.ENST_ERROR_OK;
                acts.CurrentActsModeContainer.Sffs.Sfpw = _inputSFTPUserPassword;
            }
            else
            {
                // Also reached when the text is acceptable but CurrentActsModeContainer is null,
                // so Sfpw is left as it was.
                isValidSFTPUserPass.ErrorCode = ENSTError.ERROR_CODE.ENST_ERROR_COMMON_PARAMETER_CHECK_NG;
            }
            NotifyPropertyChanged("SFTPUserPassInvalidMsg");
        }

        /// <summary>
        /// Stores Ftsn only when valid. Otherwise the record keeps its earlier server name.
        /// </summary>
        public void CheckAndSetFTPServerName()
        {
            if (NetworkCommonUtil.CheckAsciiNormalStr(_inputFTPServerName) && (acts.CurrentActsModeContainer != null))
            {
                isValidFTPServerName = true;
                acts.CurrentActsModeContainer.Ftfs.Ftsn = _inputFTPServerName;
            }
            else
            {
                isValidFTPServerName = false;
            }
            NotifyPropertyChanged("FTPServerNameInvalidMsg");
        }

        public void CheckAndSetFTPServerPort()
        {
            // CheckPortNumberStr gives null for a rejected port, and otherwise a normalized string
            // that may differ from the entry text.
            string serverPortStr = NetworkCommonUtil.CheckPortNumberStr(_inputFTPServerPort);
            if ((serverPortStr != null) && (acts.CurrentActsModeContainer != null))
            {
                isValidFTPServerPort = true;
                acts.CurrentActsModeContainer.Ftfs.Ftsp = serverPortStr;
                // A changed normalized string is written back through the property. That setter calls
                // InvalidateInheritedPasswords, so an unchanged port keeps the inherited passwords.
                if (serverPortStr != _inputFTPServerPort)
                {
                    InputFTPServerPort = serverPortStr;
                }
            }
            else
            {
                // Also false when the port is acceptable but no container exists. Ftsp is left
                // unchanged.
                isValidFTPServerPort = false;
            }
            NotifyPropertyChanged("FTPServerPortInvalidMsg");
        }

        public void CheckAndSetFTPFolderPath()
        {
            // Uses CheckFolderPath rather than the ASCII test applied to names.
            if (NetworkCommonUtil.CheckFolderPath(_inputFtpFolderPath) && (acts.CurrentActsModeContainer != null))
            {
                isValidFTPFolderPath = true;
                acts.CurrentActsModeContainer.Ftfs.Ftfp = _inputFtpFolderPath;
            }
            else
            {
                isValidFTPFolderPath = false;
            }
            NotifyPropertyChanged("FTPFolderPathInvalidMsg");
        }

        /// <summary>
        /// Stores Ftun only when valid. InitializeLoginMethod reads Ftun only at load, so this
        /// doesn't change the selected login method.
        /// </summary>
        public void CheckAndSetFTPUserName()
        {
            if (NetworkCommonUtil.CheckAsciiNormalStr(_inputFtpUserName) && (acts.CurrentActsModeContainer != null))
            {
                isValidFTPUserName = true;
                acts.CurrentActsModeContainer.Ftfs.Ftun = _inputFtpUserName;
            }
            else
            {
                isValidFTPUserName = false;
            }
            NotifyPropertyChanged("FTPUserNameInvalidMsg");
        }

        /// <summary>
        /// Same three-way result as CheckAndSetSFTPUserPass, storing into Ftup instead.
        /// </summary>
        public void CheckAndSetFTPUserPass()
        {
            if (!NetworkCommonUtil.IsOneByteChar(_inputFtpUserPass))
            {
                isValidFTPUserPass.ErrorCode = ENSTError.ERROR_CODE.ENST_ERROR_PASSWORD_TWOBYTE;
            }
            else if (NetworkCommonUtil.CheckAsciiNormalStr(_inputFtpUserPass) && (acts.CurrentActsModeContainer != null))
            {
                isValidFTPUserPass.ErrorCode = ENSTError.ERROR_CODE.ENST_ERROR_OK;
                acts.CurrentActsModeContainer.Ftfs.Ftup = _inputFtpUserPass;
            }
            else
            {
                isValidFTPUserPass.ErrorCode = ENSTError.ERROR_CODE.ENST_ERROR_COMMON_PARAMETER_CHECK_NG;
            }
            NotifyPropertyChanged("FTPUserPassInvalidMsg");
        }

        /// <summary>
        /// Stores Fpsn only when valid. Whether the proxy entries matter at all is decided later in
        /// CheckData.
        /// </summary>
        public void CheckAndSetFTPProxyServerName()
        {
            if (NetworkCommonUtil.CheckAsciiNormalStr(_inputFtpProxyServerName) && (acts.CurrentActsModeContainer != null))
            {
                isValidFTPProxyServerName = true;
                acts.CurrentActsModeContainer.Ftfs.Fpsn = _inputFtpProxyServerName;
            }
            else
            {
                isValidFTPProxyServerName = false;
            }
            NotifyPropertyChanged("FTPProxyServerNameInvalidMsg");
        }

        public void CheckAndSetFTPProxyPortNumber()
        {
            // This works the same way as the server port check. The normalized proxy port goes
            // into acts and, when changed, back into the entry. Writing it back also runs
            // InvalidateInheritedPasswords.
            string proxyPortStr = NetworkCommonUtil.CheckPortNumberStr(_inputFTPProxyServerPort);
            if ((proxyPortStr != null) && (acts.CurrentActsModeContainer != null))
            {
                isValidFTPProxyServerPort = true;
                acts.CurrentActsModeContainer.Ftfs.Fpsp = proxyPortStr;
                if (proxyPortStr != _inputFTPProxyServerPort)
                {
                    InputFTPProxyServerPort = proxyPortStr;
                }
            }
            else
            {
                isValidFTPProxyServerPort = false;
            }
            NotifyPropertyChanged("FTPProxyServerPortInvalidMsg");
        }

        /// <summary>
        /// Empty text means no message. Every failed bool check shows the same common invalid-input
        /// text.
        /// </summary>
        public string SFTPUserNameInvalidMsg
        {
            get
            {
                if (isValidSFTPUserName)
                {
                    return "";

                }
                else
                {
                    return ENST.Resources.COMMON_Msg_Invalid_Input;
                }
            }
        }

        /// <summary>
        /// Maps OK to empty text, PASSWORD_TWOBYTE to the short two-byte message, and every other
        /// code, such as COMMON_PARAMETER_CHECK_NG, to the common invalid-input text.
        /// </summary>
        public string SFTPUserPassInvalidMsg
        {
            get
            {
                string value = "";
                switch (isValidSFTPUserPass.ErrorCode)
                {
                    case ENSTError.ERROR_CODE.ENST_ERROR_OK:
                        value = "";
                        break;
                    case ENSTError.ERROR_CODE.ENST_ERROR_PASSWORD_TWOBYTE:
                        value = ENST.Resources.COMMON_Msg_Error_InputPassword_2byte_short;
                        break;
                    default:
                        value = ENST.Resources.COMMON_Msg_Invalid_Input;
                        break;
                }

                return value;
            }
        }
        public string FTPServerNameInvalidMsg
        {
            get
            {
                if (isValidFTPServerName)
                {
                    return "";

                }
                else
                {
                    return ENST.Resources.COMMON_Msg_Invalid_Input;
                }
            }
        }
        public string FTPServerPortInvalidMsg
        {
            get
            {
                if (isValidFTPServerPort)
                {
                    return "";

                }
                else
                {
                    return ENST.Resources.COMMON_Msg_Invalid_Input;
                }
            }
        }
        public string FTPFolderPathInvalidMsg
        {
            get
            {
                if (isValidFTPFolderPath)
                {
                    return "";

                }
                else
                {
                    return ENST.Resources.COMMON_Msg_Invalid_Input;
                }
            }
        }
        public string FTPUserNameInvalidMsg
        {
            get
            {
                if (isValidFTPUserName)
                {
                    return "";

                }
                else
                {
                    return ENST.Resources.COMMON_Msg_Invalid_Input;
                }
            }
        }
        /// <summary>
        /// Same mapping as SFTPUserPassInvalidMsg, applied to the FTP password.
        /// </summary>
        public string FTPUserPassInvalidMsg
        {
            get
            {
                string value = "";
                switch (isValidFTPUserPass.ErrorCode)
                {
                    case ENSTError.ERROR_CODE.ENST_ERROR_OK:
                        value = "";
                        break;
                    case ENSTError.ERROR_CODE.ENST_ERROR_PASSWORD_TWOBYTE:
                        value = ENST.Resources.COMMON_Msg_Error_InputPassword_2byte_short;
                        break;
                    default:
                        value = ENST.Resources.COMMON_Msg_Invalid_Input;
                        break;
                }

                return value;
            }
        }

        public string FTPProxyServerNameInvalidMsg
        {
            get
            {
                if (isValidFTPProxyServerName)
                {
                    return "";

                }
                else
                {
                    return ENST.Resources.COMMON_Msg_Invalid_Input;
                }
            }
        }
        public string FTPProxyServerPortInvalidMsg
        {
            get
            {
                if (isValidFTPProxyServerPort)
                {
                    return "";

                }
                else
                {
                    return ENST.Resources.COMMON_Msg_Invalid_Input;
                }
            }
        }

        /// <summary>
        /// Runs every check first, whatever the mode, so every message is refreshed and every valid
        /// entry is written into acts. Only then does it judge which flags count for the selected
        /// Ftpm. Server name, port and folder path must pass in every mode.
        /// </summary>
        public bool CheckData()
        {
            //settings check
            CheckAndSetSFTPUserName();
            CheckAndSetSFTPUserPass();

            CheckAndSetFTPServerName();
            // The password checks have already run. If this writes a normalized port back,
            // InvalidateInheritedPasswords can then blank an inherited password and set its code
            // to OK.
            CheckAndSetFTPServerPort();
            CheckAndSetFTPFolderPath();
            CheckAndSetFTPUserName();
            CheckAndSetFTPUserPass();
            CheckAndSetFTPProxyServerName();
            CheckAndSetFTPProxyPortNumber();

            //if error exists, return error
            if (!isValidFTPServerName || !isValidFTPServerPort || !isValidFTPFolderPath)
            {
                return false;
            }

            // Example: with SFTP selected, an invalid FTP user name doesn't matter, but an SFTP
            // password holding two-byte text returns false.
            switch (SelectedFtpm.Value)
            {
                case ENST.NESDKWrap.NESDK_SEARCH_VALUE_NETWORK_FTPS_MODE_SFTP:
                    if (!isValidSFTPUserName || isValidSFTPUserPass.ErrorCode != ENSTError.ERROR_CODE.ENST_ERROR_OK)
                    {
                        return false;
                    }
                    break;
                // FTPS checks the FTP user name and password only for the login-password method.
                // The proxy entries are not judged in this mode.
                case ENST.NESDKWrap.NESDK_SEARCH_VALUE_NETWORK_FTPS_MODE_FTPS:
                    // The method is matched by its display text from resources, the same text used
                    // to build loginMethodList.
                    if (SelectedLoginMethod.Name.Equals(ENST.Resources.FTPSetting_Choice_LoginPassword))
                    {
                        if (!isValidFTPUserName || isValidFTPUserPass.ErrorCode != ENSTError.ERROR_CODE.ENST_ERROR_OK)
                        {
                            return false;
                        }
                    }

                    break;
                // Covers the plain FTP mode (NOT) and any other value. Credentials are judged as
                // for FTPS, plus the proxy name and port when the proxy option is YES.
                default:
                    if (SelectedLoginMethod.Name.Equals(ENST.Resources.FTPSetting_Choice_LoginPassword))
                    {
                        if (!isValidFTPUserName || isValidFTPUserPass.ErrorCode != ENSTError.ERROR_CODE.ENST_ERROR_OK)
                        {
                            return false;
                        }
                    }

                    // Example: with proxy set to YES, a port entry that CheckPortNumberStr rejects
                    // returns false even if every other check passed.
                    if (SelectedFpss.Value == ENST.NESDKWrap.NESDK_SEARCH_VALUE_NETWORK_PROXY_SERVER_YES)
                    {
                        if (!isValidFTPProxyServerName || !isValidFTPProxyServerPort)
                        {
                            return false;
                        }
                    }
                    break;
            }

            return true;

        }

        /// <summary>
        /// Switches from passive back to active through SelectedFttm, which writes Fttm and can
        /// blank inherited passwords. If active mode is already selected, nothing happens.
        /// </summary>
        public void ResetFTPPassiveMode()
        {
            if (SelectedFttm.Value == ENST.NESDKWrap.NESDK_SEARCH_VALUE_NETWORK_FTP_MODE_PASSIVE)
            {
                foreach (PassiveMode item in FttmList)
                {
                    if (item.Value == ENST.NESDKWrap.NESDK_SEARCH_VALUE_NETWORK_FTP_MODE_ACTIVE)
                    {
                        SelectedFttm = item;
                    }
                }
            }
        }


        /// <summary>
        /// Turns the proxy option to NOT when it is YES, then empties both proxy entries even if it
        /// was already NOT. Fpsn and Fpsp in the record keep their values until the proxy checks
        /// run.
        /// </summary>
        public void ResetFTPProxySetting()
        {
            if (SelectedFpss.Value == ENST.NESDKWrap.NESDK_SEARCH_VALUE_NETWORK_PROXY_SERVER_YES)
            {
                foreach (ProxyOption item in FpssList)
                {
                    if (item.Value == ENST.NESDKWrap.NESDK_SEARCH_VALUE_NETWORK_PROXY_SERVER_NOT)
                    {
                        SelectedFpss = item;
                    }
                }
            }

            // Both assignments go through the setters, so each one also runs
            // InvalidateInheritedPasswords.
            InputFTPProxyServerName = "";
            InputFTPProxyServerPort = "";
        }

        /// <summary>
        /// Sets the default port for the mode without comparing it to the current text: 21 for NOT
        /// and FTPS, 22 for SFTP. Any other value leaves the entry alone. Ftsp changes only when
        /// CheckAndSetFTPServerPort accepts the new text.
        /// </summary>
        public void ResetPortSetting()
        {
            //FTP(NOT)/FTPS/SFTPが選択された時、現在値がFTP/FTPS/SFTPの初期値でない場合
            //初期値に戻す
            switch (SelectedFtpm.Value)
            {
                case ENST.NESDKWrap.NESDK_SEARCH_VALUE_NETWORK_FTPS_MODE_NOT:
                    InputFTPServerPort = "21";
                    break;
                case ENST.NESDKWrap.NESDK_SEARCH_VALUE_NETWORK_FTPS_MODE_FTPS:
                    InputFTPServerPort = "21";
                    break;
                case ENST.NESDKWrap.NESDK_SEARCH_VALUE_NETWORK_FTPS_MODE_SFTP:
                    InputFTPServerPort = "22";
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Selects the TRUST_WITH item through SelectedFsts. When that item is already selected,
        /// the setter's guard makes this a no-op.
        /// </summary>
        public void ResetFTPSSetting()
        {
            //暗号化証明書初期設定時
            foreach (FtpsTrust item in FstsList)
            {
                if (item.Value == ENST.NESDKWrap.NESDK_SEARCH_VALUE_NETWORK_FTPS_TRUST_WITH)
                {
                    SelectedFsts = item;
                }
            }
        }

        /// <summary>
        /// Clearing the user name runs InvalidateInheritedPasswords first, which may blank Sfpw in
        /// the record. Sfun changes only at the next check.
        /// </summary>
        public void ResetSFTPSetting()
        {
            //SFTP接続設定が選択された時、SFTP入力テキストボックス初期化
            InputSFTPUserName = "";
            // The password setter doesn't blank anything itself, so it comes after the name.
            InputSFTPUserPassword = "";
        }

        /// <summary>
        /// The anonymous method sets a fixed user name and a fixed placeholder mail address as the
        /// password, while the other method empties both entries. Setting the name first runs
        /// InvalidateInheritedPasswords, and the password setter then overwrites the blanked entry.
        /// The new values reach Ftun and Ftup only through their checks.
        /// </summary>
        public void ResetFTPUserSetting()
        {
            //FTP登録設定が選択された時
            //表示メッセージ=anonymousの場合、ユーザー名=anonymous/パスワード=既定のメールアドレス
            //表示メッセージ=ParamSearch登録の場合、ユーザー名/パスワード=初期化
            if (SelectedLoginMethod.Name.Equals(ENST.Resources.FTPSetting_Choice_Annonymous))
            {
                InputFtpUserName = "anonymous";
                InputFtpUserPass = "anonymous-user@mail.example";
            }
            else
            {
                InputFtpUserName = "";
                InputFtpUserPass = "";
            }
        }

        /// <summary>
        /// Setting it blanks inherited passwords and notifies, with no guard against null or an
        /// unchanged path. The path is not written into acts here.
        /// </summary>
        public string CertFilePath
        {
            get
            {
                return certFilePath;
            }
            set
            {
                InvalidateInheritedPasswords();
                certFilePath = value;
                NotifyPropertyChanged("CertFilePath");
            }
        }

        private string certFilePath;

        /// <summary>
        /// Blanks each loaded password once: in the entry, in the record and in its error state. It
        /// then clears that password's flag so later edits leave new passwords alone. Both
        /// inherited passwords go at the first qualifying change, whichever field changed. It does
        /// nothing during initialization or before EnableInheritedPasswordInvalidation.
        /// </summary>
        private void InvalidateInheritedPasswords()
        {
            if (isInitializing || !isPasswordInvalidationEnabled)
            {
                return;
            }

            if (hasInheritedFtpPassword)
            {
                hasInheritedFtpPassword = false;
                // Writes the backing field rather than InputFtpUserPass, and raises the
                // notification by hand below.
                _inputFtpUserPass = "";
                // The null-conditional chain skips the record when any link is missing, leaving
                // only the entry blanked.
                if (acts?.CurrentActsModeContainer?.Ftfs != null)
                {
                    acts.CurrentActsModeContainer.Ftfs.Ftup = "";
                }
                // The code goes to OK so no stale password message remains beside the now empty
                // entry.
                isValidFTPUserPass.ErrorCode = ENSTError.ERROR_CODE.ENST_ERROR_OK;
                NotifyPropertyChanged("InputFtpUserPass");
                NotifyPropertyChanged("FTPUserPassInvalidMsg");
            }

            // Handled separately from the FTP password, so either one can be inherited without the
            // other.
            if (hasInheritedSftpPassword)
            {
                hasInheritedSftpPassword = false;
                _inputSFTPUserPassword = "";
                if (acts?.CurrentActsModeContainer?.Sffs != null)
                {
                    acts.CurrentActsModeContainer.Sffs.Sfpw = "";
                }
                isValidSFTPUserPass.ErrorCode = ENSTError.ERROR_CODE.ENST_ERROR_OK;
                NotifyPropertyChanged("InputSFTPUserPassword");
                NotifyPropertyChanged("SFTPUserPassInvalidMsg");
            }
        }

        /// <summary>
        /// Public switch for the blanking. It can only be turned on, and nothing in this class
        /// calls it.
        /// </summary>
        public void EnableInheritedPasswordInvalidation()
        {
            isPasswordInvalidationEnabled = true;
        }
    }
}
