/*
 * Lists the camera's numbered WFT setting slots and runs one write, read, change or delete action
 * on the slot the user picks. The constructor turns each WftCameraData into a WftDispData row
 * numbered from 1, and it also fixes the action type. The view sets SelectedItem, and Action then
 * turns the row number into the camera's 0-based slot index before calling the EOSCamera method.
 * Each camera call reports through a callback that assigns a captured local error, and the method
 * reads that local only after the call returns.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using com.canon.eos;
using com.canon.eos.EDSDK;
using Microsoft.Maui.Controls;
namespace ENST
{
	/// <summary>
	/// One row of the slot list: Index is the 1-based slot number shown to the user, IsSelect marks
	/// the row matching the current-setting number given to the view model, and IsValid comes from
	/// WftCameraData.isValid.
	/// </summary>
	public class WftDispData
	{
		private int _Index;
		private string _Name;
		private string _Net;
		private string _Act;
		private bool _HasSecondarySetting;
		private bool _isSelect;
		private bool _isValid;

		/// <summary>
		/// Empty row whose name is the setting-none label, and which is neither valid nor selected.
		/// </summary>
		public WftDispData(int inIndex)
		{
			_Index = inIndex;
			_Name = ENST.Resources.CameraWftDatas_Label_SettingNone;
			_Act = "";
			_Net = "";
			_HasSecondarySetting = false;
			_isSelect = false;
			_isValid = false;
		}
		public WftDispData(string inName, string inActMode, string inNetMode, bool inHasSecondary, int inIndex, bool inIsSelect, bool inIsValid)
		{
			_Index = inIndex;
			_Name = inName;
			_Act = inActMode;
			_Net = inNetMode;
			_HasSecondarySetting = inHasSecondary;
			_isSelect = inIsSelect;
			_isValid = inIsValid;
		}
		public int Index
		{
			get { return _Index; }
		}

        /// <summary>
        /// Builds the list text from a mark, the slot number, and then either the act mode, name
        /// and network mode or the setting-none label. For example, a selected valid row 2 with act
        /// "A", an empty name and net "N" gives "◆ SET2 : A, (no-name label), N". An invalid
        /// unselected row 3 gives two spaces, " SET3 : ", and then the setting-none label.
        /// </summary>
        public string Description
        {
            get
            {
                String name = "";
                String selectMark = (_isSelect) ? "◆" : "  ";

		        string prefix = " SET" + _Index + " : ";
				if (_isValid) {
					string settingName = _Name == "" ? "(" + ENST.Resources.COMMON_Picker_Setting_NoName + ")" : _Name;
					name = _Act + ", " + settingName + ", " + _Net;
				}
				else {
					name = ENST.Resources.CameraWftDatas_Label_SettingNone;
				}

                return selectMark + prefix + name;
            }
        }

        /// <summary>
        /// The secondary-setting label appears only when the row has secondary data and its name is
        /// not the setting-none label, which the one-argument constructor assigns; otherwise the
        /// detail is empty.
        /// </summary>
        public string Detail
        {
			get {
				if (_Name != ENST.Resources.CameraWftDatas_Label_SettingNone)
				{
					if (_HasSecondarySetting)
					{
						return ENST.Resources.CameraWftDatas_Label_HasSecondary;
					}
					else
					{
						return "";
					}
				}
					return "";
			}
        }
		public bool IsSelect
		{
			get { return _isSelect; }
			set { _isSelect = value; }
		}
		public bool IsValid
		{
			get { return _isValid; }
			set { _isValid = value; }
		}
	}
    public class CameraWftDatasViewModel : INotifyPropertyChanged
    {
        WftDataActionType _dataAction;
        public enum WftDataActionType
        {
            Write,
            Read,
            Change,
            Delete
        }

        public enum ErrorWftDataAction
        {
            Success,
            CamNotConnect,
            NotSelect,
            CommandFail,
            Index, //不正なインデックス
            InValid, //該当項目はデータ保存されていない項目
            InValidData, //該当の項目のデータが保存されているがWiFiデータではないため不正
            AlreadyExistData, //すでにデータが保存されている項目を選択している
            IsSelect,
            WriteCancel,
            Unknown,
        }

                public event PropertyChangedEventHandler PropertyChanged;
        public CameraWftDatasViewModel.WftDataActionType WftDataAction
        {
            get { return _dataAction; }
        }

        List<WftDispData> list = new List<WftDispData>();
        int CurrentSelectWftDataNum = -1;
        public CameraWftDatasViewModel()
        {
            Initialize();
        }

        public CameraWftDatasViewModel(int currentSelectDataNum, List<WftCameraData> inList, CameraWftDatasViewModel.WftDataActionType type)
        {
            Initialize();
            CurrentSelectWftDataNum = currentSelectDataNum;
            _dataAction = type;

            // Row numbers start at 1 to match the SETn labels, and Action subtracts 1 to reach the
            // camera's slot index. currentSelectDataNum is compared with these numbers, so it is
            // 1-based too.
            int i = 1;
            foreach (WftCameraData data in inList)
            {
                bool isSelect = (i == currentSelectDataNum);
                String actMode = "", netMode = "";
                // The first mode field wins when it is non-empty. Otherwise the second is used if
                // it is not null, and the mode stays "" if neither applies.
                if (!data.ActMode1.Equals(""))
                {
                    actMode = data.ActMode1;
                }
                else if (data.ActMode2 != null)
                {
                    actMode = data.ActMode2;
                }

                if (!data.NetMode1.Equals(""))
                {
                    netMode = data.NetMode1;
                }
                else if (data.NetMode2 != null)
                {
                    netMode = data.NetMode2;
                }
                WftDispData item = new WftDispData(data.Name, actMode, netMode, data.HasSecondary, i, isSelect, data.isValid);
                list.Add(item);
                i++;
            }
            // The first row is the initial selection, so inList needs at least one entry or this
            // indexing throws.
            _SelectedItem = list[0];
        }
        protected void Initialize()
        {
        }
        public List<WftDispData> Items
        {
            get { return list; }
        }
        WftDispData _SelectedItem;
        /// <summary>
        /// Write-only; Action, DeleteSet and Write read the backing field instead.
        /// </summary>
        public WftDispData SelectedItem
        {
            set { _SelectedItem = value; }
        }
        /// <summary>
        /// Localized caption for the action type given to the constructor; the parameterless
        /// constructor leaves it at Write.
        /// </summary>
        public String ActionName
        {
            get
            {
                String str = "";
                switch (WftDataAction)
                {
					case WftDataActionType.Write:
						str = ENST.Resources.CameraWftDatas_Msg_Write;
						break;
					case WftDataActionType.Read:
						str = ENST.Resources.CameraWftDatas_Msg_Read;
						break;
					case WftDataActionType.Change:
						str = ENST.Resources.COMMON_Button_ChangeSetting;
						break;
					case WftDataActionType.Delete:
						str = ENST.Resources.COMMON_Button_Delete;
						break;
                }
                return str;
            }
        }
		protected void NotifyPropertyChanged(string inName)
		{
			PropertyChangedEventArgs change = new PropertyChangedEventArgs(inName);
			if (PropertyChanged != null)
			{
				PropertyChanged(this, change);
			}
		}
        /// <summary>
        /// Returns NotSelect when no row is chosen, and InValid for a read of an empty slot. A
        /// change on an empty slot or on the already selected slot sends nothing and still returns
        /// Success. For example, choosing row SET3 writes, reads or changes camera slot 2.
        /// </summary>
        public async Task<ErrorWftDataAction> Action()
        {
            ErrorWftDataAction error = ErrorWftDataAction.Success;
            if (_SelectedItem != null)
            {
                int select_no = _SelectedItem.Index;
                switch (WftDataAction)
                {
                    case WftDataActionType.Write:
                        error = await Write(select_no-1);
                        break;
                    case WftDataActionType.Read:
                        if (_SelectedItem.IsValid)
                        {
                            error = Read(select_no-1);
                        }
						else
						{
							error = ErrorWftDataAction.InValid;
						}
                        break;
                    case WftDataActionType.Change:
                        if (_SelectedItem.IsValid && !_SelectedItem.IsSelect)
                        {
                            error = ChangeSettingNumber(_SelectedItem.Index-1);
                        }
                        break;
                    case WftDataActionType.Delete:
                        error = DeleteSet();
                       break;
                }
            }
            else
            {
                error = ErrorWftDataAction.NotSelect;
            }
            return error;
        }
        /// <summary>
        /// Returns NotSelect when no row is chosen. It refuses empty slots with InValid and the
        /// currently selected slot with IsSelect; any other slot is deleted with type 0 at the
        /// row's 0-based index.
        /// </summary>
        public ErrorWftDataAction DeleteSet()
        {
            ErrorWftDataAction error = ErrorWftDataAction.Unknown;
            if(_SelectedItem != null)
            {
                if (!_SelectedItem.IsValid)
                {
                    error = ErrorWftDataAction.InValid;
                }
                else if (_SelectedItem.IsSelect)
                {
                    error = ErrorWftDataAction.IsSelect;
                }
                else
                {
                    error = DeleteSettingNumber(0, _SelectedItem.Index-1);
                }
            }
            else
            {
                error = ErrorWftDataAction.NotSelect;
            }
            
            return error;
        }

	    /// <summary>
	    /// Same teardown as CameraMacAddressViewModel.Disconnect: release the wireless-settings UI
	    /// lock, then disconnect, and do nothing without a connected camera.
	    /// </summary>
	    public void Disconnect()
	    {
		    EOSCamera camera= EOSCore.getInstance().getConnectedCamera();
		    if (camera != null){
		        camera.UIUnlock(EOSCamera.EOSLockType.WirelessSettings);
			    EOSCore.getInstance().disconnectCamera(camera, 0);
		    }
	    }

        /// <summary>
        /// Writes the binary of the setting selected in the local store into camera slot inIndex,
        /// and returns Unknown when the store has no selection. Overwriting a slot that holds data
        /// asks for confirmation first, and cancelling returns WriteCancel before anything reaches
        /// the camera.
        /// </summary>
        private async Task<ErrorWftDataAction> Write(int inIndex)
        {
            ErrorWftDataAction error = ErrorWftDataAction.Success;
            EOSCamera camera = EOSCore.getInstance().getConnectedCamera();
            if (camera == null)
            {
                return ErrorWftDataAction.CamNotConnect;
            }
            IDataStore<SettingData> ds = DataManager.Instance.SettingDataStore;
            var data = ds.SelectedData;
            
            if(data == null)
            {
                return ErrorWftDataAction.Unknown;
            }
            if(list.Count > inIndex)
            {
                if(list[inIndex].IsValid == true)
                {
                    bool result = await CommonMessageUtil.DisplayAlertDialog(ENST.Resources.COMMON_Msg_Overwrite, "", ENST.Resources.COMMON_Button_OK, ENST.Resources.COMMON_Button_Cancel);
                    if(!result)
                    {
                        return ErrorWftDataAction.WriteCancel;
                    }
                }
            }
            // Action passes the selected row's index minus 1, so this deletes the same slot that
            // is about to be written. It does so only when the slot holds data and is not the
            // currently selected slot, and a failed delete stops the write.
            if (_SelectedItem.IsValid && !_SelectedItem.IsSelect)
            {
                error = DeleteSettingNumber(0, _SelectedItem.Index - 1);
            }
            if(error != ErrorWftDataAction.Success)
            {
                return error;
            }
            // The callback replaces error only on failure. The local setting is saved when error
            // is still Success right after setWftData returns, so a failure reported later does
            // not prevent the save.
            camera.setWftData(inIndex,
                                true,
                                data.Binary,
                                delegate(EOSError err)
                                {
                                    
                                    if (err.ErrorID != EdsError.EDS_ERR_OK)
                                    {
                                        error = ErrorWftDataAction.CommandFail;
                                    }
                                });
            if(error == ErrorWftDataAction.Success)
            {
                ds.Save(data);
            }
            return error;
        }

        /// <summary>
        /// The slot's bytes become a new setting in the local store: the current selection is
        /// cleared, and the new setting is added at the front and selected (an equal setting
        /// already there is selected instead). As with Write, the callback's error counts only if
        /// the callback ran before return.
        /// </summary>
        private ErrorWftDataAction Read(int inIndex )
        {
            EOSCamera camera = EOSCore.getInstance().getConnectedCamera();
            
            ErrorWftDataAction error = ErrorWftDataAction.Success;
            if (camera == null)
            {
                return ErrorWftDataAction.CamNotConnect;
            }
            // On failure the callback returns before touching the store, so the local selection
            // stays as it was.
            camera.getWftData(inIndex, true, delegate(com.canon.eos.EOSError err, byte[] data)
            {
                if (err.ErrorID != EdsError.EDS_ERR_OK)
                {
                    error = ErrorWftDataAction.CommandFail;
                    return;
                }
                IDataStore<SettingData> ds = DataManager.Instance.SettingDataStore;
                SettingData setData = new SettingData();
                setData.Init();
                setData.Binary = data;
                setData.init_ID();
                ds.UnSelect();
                ds.Select(setData);
            });
            return error;
        }
        /// <summary>
        /// Sends the change-setting-number command for slot inIndex. It returns CamNotConnect
        /// without a camera and CommandFail when the callback reports an error in time.
        /// </summary>
        private ErrorWftDataAction ChangeSettingNumber(int inIndex)
        {
            ErrorWftDataAction error = ErrorWftDataAction.Success;
            EOSCamera camera = EOSCore.getInstance().getConnectedCamera();
            if (camera == null)
            {
                return ErrorWftDataAction.CamNotConnect;
            }
            
            camera.changeWftSettingNumber(inIndex, true, delegate(com.canon.eos.EOSError err)
            {
                if (err.ErrorID != EdsError.EDS_ERR_OK)
                {
                    error = ErrorWftDataAction.CommandFail;
                }
            });
            return error;
        }

        /// <summary>
        /// inType is passed through unchanged, and both callers pass 0; errors map as in
        /// ChangeSettingNumber.
        /// </summary>
        private ErrorWftDataAction DeleteSettingNumber(int inType, int inIndex)
        {
            ErrorWftDataAction error = ErrorWftDataAction.Success;
            EOSCamera camera = EOSCore.getInstance().getConnectedCamera();
            if (camera == null)
            {
                return ErrorWftDataAction.CamNotConnect;
            }
            
            camera.deleteWftSettingNumber(inType, inIndex, true, delegate(com.canon.eos.EOSError err)
            {
                if (err.ErrorID != EdsError.EDS_ERR_OK)
                {
                    error = ErrorWftDataAction.CommandFail;
                }
            });
            return error;
        }
    }
}
