/*
 * Tracks cameras reported by the EOS SDK, keeps the supported USB models and holds one selected
 * camera for the top page. Initialize registers HandleEvent and scans once; each detection event
 * makes updateDetectCameraList re-read the core's detection list, briefly connect to still-only
 * models to reject one in video mode, then replace the list and choose a selection. DetectCamera
 * wraps one detection dictionary and derives the names used for matching and display, while the
 * DetectedCameraList getter numbers duplicate display names. The Wi-Fi readers need a camera
 * already connected through EOSCore.
 */
using com.canon.eos;
using com.canon.eos.EDSDK;
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using static DotnetEdsNIFParse.NIFParseWrap;

namespace ENST.Top
{
    /// <summary>
    /// Read-only view over one detection dictionary; each property returns an empty string or 0
    /// when its key is absent, and only SubName is writable.
    /// </summary>
    class DetectCamera
    {
        private Dictionary<string, object> dictionary;
        /// <summary>
        /// Once non-empty it overrides Name in Name_forDisp, and nothing here clears it again.
        /// </summary>
        public String SubName = "";  // 検出カメラのキーが重複した場合(Name_ForDisp,Wifi接続カメラ名)

        public DetectCamera(Dictionary<string, object> inDict)
        {
            this.dictionary = inDict;
        }

        /// <summary>
        /// Only the presence of the USB ID key decides this; its value is not inspected.
        /// </summary>
        public bool IsUsbConnected
        {
            get { return dictionary.ContainsKey("EOS_DETECT_CAMERA_USB_ID"); }
        }
        public string Name
        {
            get
            {
                if (dictionary.ContainsKey("EOS_DETECT_CAMERA_NAME"))
                {
                    string tempName = (string)dictionary["EOS_DETECT_CAMERA_NAME"];
                    // A name containing the checked prefix loses each occurrence of that prefix
                    // followed by a space; any other name is kept but marked as unofficial.
                    // Without a name key the USB ID serves as name, and with neither the name is
                    // empty.
                    if (tempName.Contains("Canon")) {
                        return tempName.Replace("Canon ","");
                    }
                    else
                    {
                        return tempName + " <Not Official Name>";
                    }
                    
                }
                else if (dictionary.ContainsKey("EOS_DETECT_CAMERA_USB_ID"))
                {
                    return (string)dictionary["EOS_DETECT_CAMERA_USB_ID"];
                }
                return "";
            }
        }
        public string Name_forDisp
        {
            get
            {
                // The getter writes state: a camera with no name and no SubName receives the
                // no-name resource in parentheses as SubName, so later reads return it directly.
                if (Name.Equals("") && SubName.Equals(""))
                {
                    SubName = "(" + Resources.COMMON_Picker_Setting_NoName + ")";
                }
                if (!SubName.Equals(""))
                {
                    return SubName;
                }
                return Name;
            }
        }
        public string PortName
        {
            get
            {
                // ConnectCamera prefixes this value with "USBID:" to form the connection target,
                // so an absent key still leads to a connect call.
                if (dictionary.ContainsKey("EOS_DETECT_CAMERA_PORT_NAME"))
                {
                    return (string)dictionary["EOS_DETECT_CAMERA_PORT_NAME"];
                }
                return "";
            }
        }


        public UInt32 ModelID
        {
            get
            {
                if (dictionary.ContainsKey("EOS_DETECT_CAMERA_MODEL_ID"))
                {
                    // The stored value is unboxed directly and must be boxed as UInt32; 0 means
                    // the key was absent and is what the support checks then receive.
                    return (UInt32)dictionary["EOS_DETECT_CAMERA_MODEL_ID"];
                }
                return 0;
            }
        }
    }


    internal class TopCameraViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Set only from a successful ConnectCamera callback and compared by reference in
        /// HandleCameraDisconnected to decide whether a disconnect concerns this view model's
        /// camera.
        /// </summary>
        private EOSCamera? targetConnectedCamera = null;

        /// <summary>
        /// カメラ検知後自動で選ばれるCamera
        /// UI上、常に選ばれているようにしている
        /// </summary>
        private DetectCamera? _SelectedCamera;
        /// <summary>
        /// Refreshed on every read of IsSelectCameraItem.
        /// </summary>
        private Boolean _isSelectCameraItem = false;

        public delegate void UpdateCameraButtonHandler();
        /// <summary>
        /// Invoked without arguments by updateCameraButtonState, which runs on every assignment to
        /// SelectedCameraItem; while null the call is skipped.
        /// </summary>
        public UpdateCameraButtonHandler UpdateCameraBtnStateEvent;


        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string inName)
        {
            PropertyChangedEventArgs args = new PropertyChangedEventArgs(inName);
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, args);
            }
        }

        private List<DetectCamera> _DetectedCameraList = new List<DetectCamera>();

        public TopCameraViewModel()
        {
            Initialize();


        }

        //------------------------

        /// <summary>
        /// カメラのUILockをかけてからカメラに接続する
        /// </summary>
        /// <returns></returns>
        public Boolean ConnectCameraWithUILock()
        {
            // The UI is locked only after a successful connect, and the lock goes to whatever
            // camera EOSCore reports as connected, not to the DetectCamera object.
            Boolean ret = ConnectCamera(_SelectedCamera);
            if (ret)
            {
                EOSCamera camera = EOSCore.getInstance().getConnectedCamera();
                if (camera != null)
                {
                    camera.UILock(true);
                }
            }
            return ret;
        }

        public Boolean ConnectCamera(DetectCamera? detectCamera)
        {
            Boolean isConnected = false;
            if (detectCamera != null)
            {

                // The lambda writes the captured local isConnected, so true is returned only if
                // the callback has run with EDS_ERR_OK before connectCamera returns; a null
                // argument skips the call and yields false.
                EOSCore.getInstance().connectCamera("USBID:" + detectCamera.PortName, true, (err, connectedCamera) =>
                {
                    if (err.ErrorID == EdsError.EDS_ERR_OK)
                    {
                        targetConnectedCamera = connectedCamera;
                        isConnected = true;
                    }
                });
            }

            return isConnected;
        }

        // カメラ情報構造体外部公開用
        public DetectCamera? SelectedCameraItem
        {
            get { return _SelectedCamera; }
            set
            {
                _SelectedCamera = value;
                NotifyPropertyChanged("SelectedCameraItem");
                updateCameraButtonState();
            }
        }
        public Boolean IsSelectCameraItem
        {
            get
            {
                // Uses Name, not Name_forDisp, so a camera listed under the no-name label still
                // counts as not selected.
                _isSelectCameraItem = (_SelectedCamera != null && _SelectedCamera.Name != "");
                return _isSelectCameraItem;
            }
        }

        public Boolean IsWritableCameraItem
        {
            get
            {
                // The empty-store test comes first so SelectedData is read only when data exists;
                // the last test rejects a model lacking built-in Wi-Fi while the chosen setting's
                // transfer method is built-in wireless.
                if (DataManager.Instance.SettingDataStore.IsDataEmpty) { return false; }

                if (!IsSelectCameraItem) { return false; }

                if (_SelectedCamera != null && CameraManager.Instance.isNotSupportBuiltInWiFiCamera(_SelectedCamera.ModelID)
                    && (DataManager.Instance.SettingDataStore.SelectedData.NifData.Data.Nset.Smtd == NETWORK_AVAILABLE_TRANS_METHOD_N.NETWORK_AVAILABLE_TRANS_METHOD_BUILT_IN_WIRELESS))
                {
                    return false;
                }

                return true;
            }
        }
        public void updateCameraButtonState()
        {
            if (UpdateCameraBtnStateEvent != null)
            {
                UpdateCameraBtnStateEvent();
            }
        }

        public List<WftCameraData> GetWftDataList()
        {
            // Stays null when no camera is connected, so callers must check for null; otherwise
            // one entry is built per element of the set array, in array order.
            List<WftCameraData> viewDataList = null;
            EOSCamera camera = EOSCore.getInstance().getConnectedCamera();

            if (camera != null)
            {
                EdsNetworkSetInfoArray networkSetInfoArray = (EdsNetworkSetInfoArray)camera.getWftNetworkSetInfo().Data;
                EdsNetActInfoArray networkActInfoArray = (EdsNetActInfoArray)camera.getWftActInfo().Data;
                EdsNetActInfoArray networkNetInfoArray = (EdsNetActInfoArray)camera.getWftNetInfo().Data;

                viewDataList = new List<WftCameraData>();
                for (UInt32 i = 0; i < networkSetInfoArray.arrayNetworkSetInfo.Length; i++)
                {
                    EdsNetworkSetInfo setInfo = networkSetInfoArray.arrayNetworkSetInfo[i];

                    WftCameraData viewData = new WftCameraData();
                    viewData.isValid = (setInfo.isValid != 0);
                    if (viewData.isValid)
                    {   // カメラ側に登録側が有効な場合
                        viewData.Name = setInfo.setName;
                        viewData.ActMode1 = getActInfoStr(setInfo.actInfoNum1, networkActInfoArray);
                        viewData.NetMode1 = getNetInfoStr(setInfo.netInfoNum1, networkNetInfoArray);
                        viewData.ActMode2 = getActInfoStr(setInfo.actInfoNum2, networkActInfoArray);
                        viewData.NetMode2 = getNetInfoStr(setInfo.netInfoNum2, networkNetInfoArray);
                    }
                    else
                    {
                        // Invalid sets get the no-setting label and empty first modes; ActMode2
                        // and NetMode2 are not assigned for them.
                        viewData.Name = Resources.CameraWftDatas_Label_SettingNone;
                        viewData.ActMode1 = "";
                        viewData.NetMode1 = "";
                    }

                    // Secondary設定判定
                    if (setInfo.netInfoNum1 != 0 && setInfo.netInfoNum2 != 0
                        || setInfo.actInfoNum1 != 0 && setInfo.actInfoNum2 != 0)
                    {
                        // Evaluated for valid and invalid sets alike; && binds tighter than ||, so
                        // both net numbers or both act numbers must be nonzero, e.g. net 1 and 0
                        // with act 2 and 3 gives true.
                        viewData.HasSecondary = true;
                    }
                    viewDataList.Add(viewData);
                }
            }
            return viewDataList;
        }

        private String getActInfoStr(UInt32 actInfoNum, EdsNetActInfoArray networkActInfoArray)
        {
            String ret = "";
            // actInfoNum is 1-based: 0 gives an empty string, 3 reads arrayNetActInfo[2], and
            // numbers above dataSetMaxNum also give an empty string.
            if (actInfoNum > 0 && actInfoNum <= networkActInfoArray.dataSetMaxNum)
            {
                ret = NetworkCommunication.ModeString((NETWORK_COMMUNICATION_MODE_N)networkActInfoArray.arrayNetActInfo[actInfoNum - 1].mode);
            }
            return ret;
        }

        private String getNetInfoStr(UInt32 netInfoNum, EdsNetActInfoArray networkNetInfoArray)
        {
            String ret = "";
            if (netInfoNum > 0 && netInfoNum <= networkNetInfoArray.dataSetMaxNum)
            {
                // Same 1-based lookup as getActInfoStr, but the mode is read as a transfer method
                // and rendered by NetworkInterface.
                ret = NetworkInterface.NetworkIFString((NETWORK_AVAILABLE_TRANS_METHOD_N)networkNetInfoArray.arrayNetActInfo[netInfoNum - 1].mode);
            }
            return ret;
        }

        public Int32 GetCurrentSelectSetNumber()
        {
            // -1 signals that no camera is connected; otherwise the camera's current set number is
            // returned as Int32.
            Int32 ret = -1;
            EOSCamera camera = EOSCore.getInstance().getConnectedCamera();

            if (camera != null)
            {
                EdsNetworkSetInfoArray networkSetInfoArray = (EdsNetworkSetInfoArray)camera.getWftNetworkSetInfo().Data;
                ret = (Int32)networkSetInfoArray.currentNum;
            }
            return ret;
        }


        // ビューモデルのイベントリスナなどはここで
        private void Initialize()
        {
            // When the core is not initialized nothing is registered, so the list stays empty and
            // no later events reach this view model.
            if (EOSCore.getInstance().isInitialized())
            {
                EOSCore.setOption(268470569, null);
                EOSEventListener cameraListListener = HandleEvent;
                EOSCore.getInstance().addEventListener(EOSEvent.EventType.EOS_EVENTTYPE_CANONSDK, cameraListListener);
                // Scans once at construction so cameras attached before the listener existed are
                // listed too.
                updateDetectCamera();
            }
        }

        private void HandleEvent(EOSEvent.EventType inEventType, object inObject, EOSEvent inEvent)
        {
            // Events other than detect, connect and disconnect are ignored; each handled one is
            // written to the console first.
            switch (inEvent.getEventID())
            {
                case EOSEvent.EventID.EOS_EVENTID_DETECTED:
                    Console.WriteLine("DetectViewModel.HandleEvent :: EventType = {0} / EventID = {1}",
                            inEventType, inEvent.getEventID());
                    HandleCameraDetected((List<Dictionary<String, Object>>)inEvent.EventArg);
                    break;
                case EOSEvent.EventID.EOS_EVENTID_CONNECTED:
                    Console.WriteLine("DetectViewModel.HandleEvent :: EventType = {0} / EventID = {1}",
                            inEventType, inEvent.getEventID());
                    HandleCameraConnected((EOSCamera)inEvent.EventArg);
                    break;
                case EOSEvent.EventID.EOS_EVENTID_DISCONNECTED:
                    Console.WriteLine("DetectViewModel.HandleEvent :: EventType = {0} / EventID = {1}",
                            inEventType, inEvent.getEventID());
                    HandleCameraDisconnected((EOSCamera)inEvent.EventArg);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 検出カメラリスト
        /// </summary>
        public List<DetectCamera> DetectedCameraList
        {
            get
            {
                // Suffixing pass run on every read: for each entry i from the end, each earlier
                // entry j with the same display name gets a new SubName. Three entries all named
                // "Cam" end as "Cam~(2)~", "Cam~(1)~" and "Cam", and a later read finds no
                // duplicates and changes nothing.
                if (_DetectedCameraList.Count >= 2)
                {
                    for (var i = _DetectedCameraList.Count - 1; i >= 0; i--)
                    {
                        int seqNo = 1;
                        for (var j = i - 1; j >= 0; j--)
                        {
                            if (_DetectedCameraList[i].Name_forDisp.Equals(_DetectedCameraList[j].Name_forDisp))
                            {
                                int start = _DetectedCameraList[j].Name_forDisp.IndexOf('~');  // カメラ名の後に付いた連番抽出用
                                int end = _DetectedCameraList[j].Name_forDisp.LastIndexOf('~');

                                if (start != -1 && end != -1)
                                {
                                    // 既設定番号から「～」内の数字を抽出
                                    int inStart = start + 2;
                                    // The number sits between "~(" and ")~": for "Cam~(1)~" start
                                    // is 3 and end 7, so the digits span index 5 to 5, num is 1
                                    // and the new SubName is "Cam~(2)~".
                                    int inEnd = end - 2;
                                    int num = int.Parse(_DetectedCameraList[j].Name_forDisp.Substring(inStart, inEnd - inStart + 1));

                                    // カメラ名と前回登録された番号を取得
                                    String nameStr = _DetectedCameraList[j].Name_forDisp.Substring(0, start);

                                    // 新規Switch名 = カメラ名 + "~(" + ( 抽出値 + 1 ) + ")~"
                                    String newStr = nameStr + "~(" + (num + 1).ToString() + ")~";

                                    _DetectedCameraList[j].SubName = newStr;
                                }
                                else
                                {
                                    // A name without tildes gets the next sequence number, counted
                                    // from 1 afresh for each i.
                                    _DetectedCameraList[j].SubName = _DetectedCameraList[j].Name_forDisp + "~(" + seqNo.ToString() + ")~";
                                    seqNo++;
                                }

                            }
                        }
                    }
                }
                return _DetectedCameraList;
            }
            set
            {
                // Replaces the list object instead of editing it, so bindings learn of the change
                // only through this notification.
                _DetectedCameraList = value;
                NotifyPropertyChanged("DetectedCameraList");
            }
        }
        private void HandleCameraDetected(List<Dictionary<String, Object>> inDetectList)
        {
            updateDetectCameraList();
        }

        /// <summary>
        /// Being async void, the method hands control back to its caller at the first awaited
        /// alert; the rest of the scan, the list replacement and the selection finish after the
        /// dialog closes, and no caller can await them.
        /// </summary>
        private async void updateDetectCameraList()
        {
            // isChange starts true, so the final block always replaces the list with newList and
            // re-evaluates the selection.
            Boolean isChange = true;
            List<DetectCamera> newList = new List<DetectCamera>();
            DetectCamera? newSelectedCamera = null;
            List<DetectCamera> addedCameraList = new List<DetectCamera>();
            List<DetectCamera> removedCameraList;

            // 検知したカメラを取得してリストに表示する
            foreach (Dictionary<String, Object> dict in (List<Dictionary<String, Object>>)EOSCore.getInstance().getDetectCameraList())
            {
                Boolean isExist = false;
                DetectCamera addedCamera = new DetectCamera(dict);

                //  カメラが対象機種の場合は、リストに追加
                if (CameraManager.Instance.isSupportCamera(addedCamera.ModelID) && addedCamera.IsUsbConnected)
                {
                    if (CameraManager.Instance.isSupportOnlyStillModeCamera(addedCamera.ModelID)) //  ビデオモード対応で、ビデオ撮影モードの時のみ除外
                    {
                        // A still-only model is briefly connected to read its live-view mode,
                        // which also stores it in targetConnectedCamera; if the connect fails the
                        // camera stays out of newList. A read value of 2 rejects it, and it is
                        // disconnected after the check either way.
                        if (ConnectCamera(addedCamera))
                        {
                            EOSCamera connectedCamera = EOSCore.getInstance().getConnectedCamera();

                            if (connectedCamera != null)
                            {
                                if ((int)connectedCamera.getEvfMode().Data == 2)
                                {   // ENST起動時にPowerOn状態でビデオモード(写真撮影機能非搭載の機種のみ除外)
                                    //初期表示時
                                    if (Application.Current.MainPage != null)
                                    {
                                        // With a main page present the user is alerted; before one
                                        // exists the problem is recorded in DataManager's
                                        // initialization error instead, unless an update-required
                                        // error is already pending.
                                        await CommonMessageUtil.DisplayAlertDialog(Resources.COMMON_Msg_Error_NotSupportedVideoMode, "", Resources.COMMON_Button_OK);
                                    }
                                    else
                                    {
                                        // アップグレード要求中はエラー状態を変更しない
                                        if (DataManager.Instance.initializeDataError.ErrorCode != ENSTError.ERROR_CODE.ENST_ERROR_APP_REQUIRE_UPDATE)
                                        {
                                            DataManager.Instance.initializeDataError.ErrorCode = ENSTError.ERROR_CODE.ENST_ERROR_APP_REQUIRE_CHANGE_MOVIEMODE;
                                        }
                                    }
                                }
                                else
                                {
                                    newList.Add(addedCamera);
                                }
                                EOSCore.getInstance().disconnectCamera(connectedCamera, 0);
                            }
                        }
                    }
                    else
                    {
                        newList.Add(addedCamera);
                    }

                }
                foreach (DetectCamera tmpCamera in _DetectedCameraList)
                {
                    // Matching by Name stops at the first old entry of that name; an unmatched
                    // camera is queued in addedCameraList even when it was filtered out of
                    // newList.
                    if (tmpCamera.Name == addedCamera.Name)
                    {
                        isExist = true;

                        // Reference comparison. The selection carries over to the fresh
                        // DetectCamera of the same name, if it is listed.
                        if (tmpCamera == _SelectedCamera && newList.Contains(addedCamera))
                        {
                            newSelectedCamera = addedCamera;
                        }

                        break;
                    }
                }

                if (!isExist)
                {
                    addedCameraList.Add(addedCamera);
                }
            }


            // 削除されたカメラを取得しリストから削除する
            removedCameraList = new List<DetectCamera>();
            // Removal candidates are the old entries whose Name appears in no entry of
            // addedCameraList.
            foreach (DetectCamera tmpCamera in _DetectedCameraList)
            {
                Boolean isExist = false;

                foreach (DetectCamera addedCamera in addedCameraList)
                {
                    if (addedCamera.Name == tmpCamera.Name)
                    {
                        isExist = true;
                        break;
                    }
                }

                if (!isExist)
                {
                    removedCameraList.Add(tmpCamera);
                }
            }

            // _DetectedCameraList is edited in place here, before the assignment below replaces it
            // with newList.
            foreach (DetectCamera addedCamera in addedCameraList)
            {
                _DetectedCameraList.Add(addedCamera);
                isChange = true;
            }

            foreach (DetectCamera removedCamera in removedCameraList)
            {
                _DetectedCameraList.Remove(removedCamera);
                isChange = true;
            }

            //DetectedCameraListプロパティが変化していない場合では
            //リストが更新されないので、ここで値をセットしている
            if (isChange)
            {
                // Assigning through the property raises the list notification; the
                // SelectedCameraItem setter then notifies and refreshes the button state.
                DetectedCameraList = newList;
                // The first listed camera is chosen when the selection is not listed any more (or
                // nothing was selected); with no camera listed nothing is selected.
                if (newSelectedCamera == null && newList.Count > 0)
                {
                    newSelectedCamera = newList[0];
                }
                SelectedCameraItem = newSelectedCamera;
            }
        }

        /// <summary>
        /// カメラが認識された
        /// </summary>
        /// <param name="camera"></param>
        private void HandleCameraConnected(EOSCamera camera)
        {
        }

        /// <summary>
        /// カメラの認識が解かれた
        /// </summary>
        /// <param name="camera"></param>
        private void HandleCameraDisconnected(EOSCamera camera)
        {
            // Reacts only while EOSCore still reports a connected camera and the event's camera is
            // the same object stored by the last successful ConnectCamera; then the list is
            // rescanned, the top page becomes the next page and the current page is popped.
            if (EOSCore.getInstance().getConnectedCamera() != null)
            {
                if (targetConnectedCamera == camera) {
                    updateDetectCameraList();
                    PageManager.Instance.NextPage = PageManager.PAGE_TYPE.PAGE_TOP;
                    Application.Current.MainPage.Navigation.PopAsync(); //親画面に戻る.
                }
            }
        }

        /// <summary>
        /// 接続するカメラを検出して、接続カメラを更新する
        /// </summary>
        /// <param name="camera"></param>
        private void updateConnectedCamera(EOSCamera? camera)
        {
            HandleCameraDetected((List<Dictionary<String, Object>>)EOSCore.getInstance().getDetectCameraList());
        }
        /// <summary>
        /// 検出するカメラの一覧を更新する
        /// </summary>
        private void updateDetectCamera()
        {
            // Runs the same rescan path as a detection event, fed from EOSCore's current detection
            // list.
            HandleCameraDetected((List<Dictionary<String, Object>>)EOSCore.getInstance().getDetectCameraList());
        }
    }
}
