/*
 * Lets a user edit the network set's name on a separate copy of the saved data, check it, and then
 * store it. The constructor copies SavedNset into EditingNset and fills the bound name from it,
 * marking the name valid. CheckData checks the typed name and copies it into EditingItem only if
 * it passes. Save then recomputes the two counts, replaces SavedNset with a copy, and stores the
 * selected data, so CheckData should run before Save or a new name is not saved.
 */
using System.ComponentModel;

namespace ENST.NetworkSetting
{
    class NetworkSettingViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string inName)
        {
            PropertyChangedEventArgs e = new PropertyChangedEventArgs(inName);
            // When no handler is subscribed the event is null, so the notification is skipped.
            if(PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        // 初期化
        public NetworkSettingViewModel()
        {
            Initialize();
        }
        protected void Initialize()
        {
            // 対象親データを取得
            DataManager.Instance.EditingNset = new NsetBox(DataManager.Instance.SavedNset);

            // データ系の初期化
            EditingItem = DataManager.Instance.EditingNset;

            // 項目系の初期化
            InitializeEntry();

            // エラー系の初期化
            InitializeErrMsg();
        }
        private void InitializeEntry()
        {
            // Going through the property raises a change notification; a null Snme is ignored by
            // the setter.
            InputNSETName = EditingItem.Snme;
        }
        private void InitializeErrMsg()
        {
            isValidNSETName = true;
        }
        public NsetBox EditingItem { get; private set; }

        /// <summary>
        /// 保存処理
        /// </summary>
        public void Save()
        {
            // 保存処理
            EditingItem.Nwnm = (uint)EditingItem.GetNwstNum();
            // The counts are recomputed from the current contents before copying, so the saved set
            // reflects the edits.
            EditingItem.Acnm = (uint)EditingItem.GetAcnmNum();
            DataManager.Instance.SavedNset = new NsetBox(EditingItem);

            // 所属部分を更新
            // The selected stored settings get their own new NsetBox built from the saved set, and
            // are then saved.
            DataManager.Instance.SettingDataStore.SelectedData.NifData.Data.Nset = new NsetBox(DataManager.Instance.SavedNset);
            DataManager.Instance.SettingDataStore.Save(DataManager.Instance.SettingDataStore.SelectedData);
        }
        /// <summary>
        /// キャンセル処理
        /// </summary>
        public void Cancel()
        {
            // Only the store is cancelled; EditingNset and SavedNset are left as they are here.
            DataManager.Instance.SettingDataStore.Cancel();
        }

        #region チェック
        private string _inputNSETName;
        private bool isValidNSETName;
        /// <summary>
        /// データ整合性チェック
        /// </summary>
        public bool CheckData()
        {
            CheckAndSetNSETName();

            if(isValidNSETName)
            {
                return true;
            }
            return false;
        }
        public string InputNSETName
        {
            get
            {
                return _inputNSETName;
            }
            set
            {
                // A null value is dropped: the previous text stays and no notification is raised.
                if (value != null)
                {
                    _inputNSETName = value;
                    NotifyPropertyChanged(nameof(InputNSETName));
                }
            }
        }
        public void CheckAndSetNSETName()
        {
            if (NetworkCommonUtil.CheckAsciiNormalStrNoSpace(_inputNSETName))
            {
                isValidNSETName = true;
                // An invalid name leaves EditingItem.Snme unchanged, so a later Save keeps the old
                // name.
                EditingItem.Snme = _inputNSETName;
            }
            else
            {
                isValidNSETName = false;
            }
            // The error text is re-read through this notification; it is empty when the name is
            // valid, else the resource message.
            NotifyPropertyChanged(nameof(NSETNameErrMsg));
        }
        public string NSETNameErrMsg
        {
            get
            {
                if (isValidNSETName)
                {
                    return "";
                }
                else
                {
                    return Resources.COMMON_Msg_Invalid_Input;
                }
            }
        }
        #endregion
    }
}
