/*
 * View model for the wizard step where existing or new settings are chosen. Building it copies the
 * saved NSET into DataManager's editing slot; its getters then read the first ACTS and NWST
 * entries of that copy. The create methods add timestamp-named defaults to the shared data stores,
 * the Exist checks say whether stored entries can be picked, and CheckData validates the typed
 * NSET name before the step may proceed.
 */
namespace ENST.NetworkSettingWizard;

using System.ComponentModel;
using static DotnetEdsNIFParse.NIFParseWrap;


// STEP1〜ステップ数に合わせて、データバインド用のViewModelを作成
// ※ データバインドなしのステップについては作成不要

class SettingDataSelectViewModel : INotifyPropertyChanged
{
    // プロパティ変更通知
    public event PropertyChangedEventHandler? PropertyChanged;
    protected void NotifyPropertyChanged(string inName) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName: inName));

    private int stepNum = 1;

    /// <summary>
    /// Field initializers run before the constructor, so the name comes from the selected setting
    /// data before Initialize replaces the editing copy.
    /// </summary>
    private string _inputNSETName = DataManager.Instance.SettingDataStore.SelectedData.Name;
    private bool isValidNSETName = true;

    public SettingDataSelectViewModel()
    {
        Initialize();
    }

    private void Initialize()
    {
        // Each new view model replaces EditingNset with a box built from SavedNset, so every
        // getter below reads that editing box rather than the saved one.
        DataManager.Instance.EditingNset = new(DataManager.Instance.SavedNset);
    }

    // 現在のステップ番号を返す
    public int StepNum
    {
        get { return stepNum; }
        set { stepNum = value; }
    }


    // ACTSのデフォルトデータを作成し、未登録データとして選択する
    public void CreateNewActsSetting()
    {
        ActsBox ab = new ActsBox();

        // The name uses 24-hour time, so a call at 14:05:09 gives "Act_14:05:09"; two calls within
        // the same second give the same name.
        string time_string = DateTime.Now.ToString("HH:mm:ss");
        ab.Anme = "Act_" + time_string;

        DataManager.Instance.ActsBoxDataStore.SelectNewData(ab);
    }

    // NWSTのデフォルトデータを作成し、未登録データとして選択する
    public void CreateNewNwstSetting()
    {
        NwstBox nb = new NwstBox();

        string time_string = DateTime.Now.ToString("HH:mm:ss");
        nb.Nmme = "Net_" + time_string;

        DataManager.Instance.NwstBoxDataStore.SelectNewData(nb);
    }


    public void CancelALL()
    {
    }

    // DescriptionTagを取得
    public string GetActsBoxDescriptionTag()
    {
        string descriptionTag = "";

        // Only the first ACTS entry is read; a null editing box, a null list or an empty list all
        // return "".
        NsetBox editingNset = DataManager.Instance.EditingNset;
        if (editingNset != null && editingNset.ActsBox != null && editingNset.ActsBox.Count > 0)
        {
            descriptionTag = editingNset.ActsBox[0].DescriptionTag;
        }

        return descriptionTag;
    }

    // DescriptionDataを取得
    public string GetActsBoxDescriptionData()
    {
        string descriptionData = "";

        NsetBox editingNset = DataManager.Instance.EditingNset;
        if (editingNset != null && editingNset.ActsBox != null && editingNset.ActsBox.Count > 0)
        {
            descriptionData = editingNset.ActsBox[0].DescriptionData;
        }

        return descriptionData;
    }

    // DescriptionTagを取得
    public string GetNwstBoxDescriptionTag()
    {
        string descriptionTag = "";
        
        NsetBox editingNset = DataManager.Instance.EditingNset;
        if (editingNset != null && editingNset.NwstBox != null && editingNset.NwstBox.Count > 0)
        {
            descriptionTag = editingNset.NwstBox[0].DescriptionTag;
        }

        return descriptionTag;
    }

    // DescriptionDataを取得
    public string GetNwstBoxDescriptionData()
    {
        string descriptionData = "";
        
        NsetBox editingNset = DataManager.Instance.EditingNset;
        if (editingNset != null && editingNset.NwstBox != null && editingNset.NwstBox.Count > 0)
        {
            descriptionData = editingNset.NwstBox[0].DescriptionData;
        }

        return descriptionData;
    }


    // ActsBoxはDataManagerのデータリストにあり選択が可能かを返す
    public bool IsExistSelectableActsData()
    {
        bool existData = false;

        if (DataManager.Instance.ActsBoxDataStore.DataList.Count > 0)
        {
            existData = true;
        }

        return existData;
    }

    // NwstBoxはDataManagerのデータリストにあり、ActsBoxのFTPSモードがACTIVEの場合は転送方式がFTPS-ACTIVE以外のもののみと選択できるかを返す
    public bool IsExistSelectableNwstData()
    {
        bool existData = false;
        bool isFtpsActStatus = false;

        NsetBox editingNset = DataManager.Instance.EditingNset;
        if (editingNset != null && editingNset.ActsBox != null && editingNset.ActsBox.Count > 0)
        {
            // A null mode container makes this comparison false, so the NWST list below is then
            // not filtered.
            if (editingNset.ActsBox[0].CurrentActsModeContainer?.Ftpm == NETWORK_FTPS_MODE_N.NETWORK_FTPS_MODE_ACTIVE)
            {
                isFtpsActStatus = true;
            }
        }

        // Example: with FTPS mode ACTIVE and every stored entry using FTPS_ACT, this returns
        // false; one entry with another method gives true. Without ACTIVE mode, any stored entry
        // gives true, and an empty list gives false.
        foreach (NwstBox nb in DataManager.Instance.NwstBoxDataStore.DataList)
        {
            if (!isFtpsActStatus || nb.Nmtd != NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_FTPS_ACT)
            {
                existData = true;
                break;
            }
            
        }

        return existData;
    }


    // NSETファイル名
    public string InputNSETName
    {
        get
        {
            return _inputNSETName;
        }
        set
        {
            // A null assignment is ignored, keeping the previous name and raising no notification.
            if (value != null)
            {
                _inputNSETName = value;
                NotifyPropertyChanged(nameof(InputNSETName));
            }
        }
    }

    public bool CheckData()
    {
        // Validity is recomputed from the current name here, so the returned value and
        // NSETNameErrMsg both match the latest input.
        CheckAndSetNSETName();
        if (isValidNSETName)
        {
            return true;
        }
        return false;
    }

    public void CheckAndSetNSETName()
    {
        // NSETファイル名のチェック
        if (NetworkCommonUtil.CheckAsciiNormalStrNoSpace(_inputNSETName))
        {
            isValidNSETName = true;
        }
        else
        {
            isValidNSETName = false;
        }

        // Notify
        NotifyPropertyChanged(nameof(NSETNameErrMsg));
    }

    public string NSETNameErrMsg
    {
        get
        {
            // The flag starts true, so no error text is shown until the first check fails.
            if (isValidNSETName)
            {
                return "";
            }
            return Resources.COMMON_Msg_Invalid_Input;
        }
    }

}
