// Stands in for the camera SDK (namespaces com.canon.eos and com.canon.eos.EDSDK) and for the
// camera itself, a device: a plain simulated USB camera. Only the members the app calls are here.
//
// The camera is attached by the environment variable ENST_SIM_CAMERA, read when the SDK is
// initialized and whenever the detect list is asked for. Unset or empty: no camera is detected.
// Its value is "key=value" pairs separated by ';', e.g.
//   ENST_SIM_CAMERA="model=0x40000218;name=Sim Camera;port=SIM0001;wifi=00:11:22:33:44:55;ether=00:11:22:33:44:66;mode=still;slots=3"
//   model  model id, hex with 0x or decimal (0 when absent)
//   name   camera name as the SDK reports it (absent: the detect entry has no name, the app shows the USB id)
//   port   port name, also the USB id; connectCamera("USBID:" + port) reaches the camera (default SIM0001)
//   wifi, wft, ether   MAC addresses of the built-in Wi-Fi, the WFT and the Ethernet interface
//          (an absent one is reported as 00:00:00:00:00:00, i.e. no such interface)
//   mode   still or video: getEvfMode().Data is 2 in video mode, 0 in still mode (default still)
//   slots  number of numbered setting slots (default 3)
// The same spec text always gives the same simulated camera, so its slots keep their bytes across
// connects and across unplug/plug.
//
// Test surface: SimulatedCamera.Attach(spec) plugs a camera of that spec in (it then wins over the
// environment variable) and fires EOS_EVENTID_DETECTED with the new detect list; Detach() unplugs
// it: EOS_EVENTID_DISCONNECTED with the camera (while it is still reported connected), the
// connection is dropped, then EOS_EVENTID_DETECTED with the new list. Events are delivered on the
// calling thread, so call these from the app's main thread.
//
// Slots: setWftData keeps the bytes written, getWftData gives them back, changeWftSettingNumber
// makes a slot current, deleteWftSettingNumber clears it (slot indexes are 0-based; currentNum is
// 1-based, 0 for none). getWftNetworkSetInfo/getWftNetInfo/getWftActInfo are derived from the
// bytes stored in the slots, parsed by the setting-file parser the process has initialized
// (EdsCfpInitialize): a slot is valid when its bytes parse to Root -> Data -> Nset; its name is the
// Nset name, its first two network profiles (Nwst) and first two sites (Acts) are appended to the
// net and act lists, whose entries' mode is the profile's transfer method and the site's
// communication mode. Callbacks run before the method returns when its bool argument is true,
// otherwise later on a thread-pool task.
using System.Globalization;
using DotnetEdsNIFParse;
using com.canon.eos.EDSDK;
using static DotnetEdsNIFParse.NIFParseWrap;

namespace com.canon.eos.EDSDK
{
    public static class EdsError
    {
        public const uint EDS_ERR_OK = 0;
    }

    public struct EdsNetworkSetInfo
    {
        public uint isValid;
        public string setName;
        public uint netInfoNum1;
        public uint netInfoNum2;
        public uint actInfoNum1;
        public uint actInfoNum2;
    }

    public struct EdsNetworkSetInfoArray
    {
        public uint currentNum;
        public EdsNetworkSetInfo[] arrayNetworkSetInfo;
    }

    public struct EdsNetActInfo
    {
        public uint mode;
    }

    public struct EdsNetActInfoArray
    {
        public uint dataSetMaxNum;
        public EdsNetActInfo[] arrayNetActInfo;
    }
}

namespace com.canon.eos
{
    public delegate void EOSEventListener(EOSEvent.EventType inEventType, object inObject, EOSEvent inEvent);
    public delegate void EOSResultCallback(EOSError inError);
    public delegate void EOSDataCallback(EOSError inError, byte[] inData);

    public class EOSError
    {
        public uint ErrorID { get; }

        internal EOSError(uint inErrorID)
        {
            ErrorID = inErrorID;
        }
    }

    public class EOSEvent
    {
        public enum EventType { EOS_EVENTTYPE_CANONSDK }
        public enum EventID { EOS_EVENTID_DETECTED, EOS_EVENTID_CONNECTED, EOS_EVENTID_DISCONNECTED }

        private readonly EventID id;
        public object EventArg { get; }

        internal EOSEvent(EventID inID, object inArg)
        {
            id = inID;
            EventArg = inArg;
        }

        public EventID getEventID() => id;
    }

    public class EOSProperty
    {
        public object Data { get; }

        internal EOSProperty(object inData)
        {
            Data = inData;
        }
    }

    public class EOSData
    {
        public class EOSMacAddressData
        {
            public string MacAddress { get; internal set; }
            public string MacAddressWft { get; internal set; }
            public string MacAddressEthernet { get; internal set; }
        }
    }

    public class EOSCore
    {
        private static readonly EOSCore instance = new EOSCore();
        private readonly List<EOSEventListener> listeners = new List<EOSEventListener>();
        private bool initialized;
        private EOSCamera connected;

        public static EOSCore getInstance() => instance;

        public EOSError initialize()
        {
            initialized = true;
            SimulatedCamera.Current();
            return new EOSError(EdsError.EDS_ERR_OK);
        }

        public void terminate()
        {
            connected = null;
            listeners.Clear();
            initialized = false;
        }

        public bool isInitialized() => initialized;

        // The simulated camera has no options to set.
        public static void setOption(int inOption, object inValue)
        {
        }

        public void addEventListener(EOSEvent.EventType inType, EOSEventListener inListener)
        {
            listeners.Add(inListener);
        }

        public List<Dictionary<string, object>> getDetectCameraList()
        {
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            EOSCamera camera = SimulatedCamera.Current();
            if (camera != null)
            {
                Dictionary<string, object> entry = new Dictionary<string, object>();
                entry["EOS_DETECT_CAMERA_USB_ID"] = camera.Port;
                if (camera.Name != null)
                {
                    entry["EOS_DETECT_CAMERA_NAME"] = camera.Name;
                }
                entry["EOS_DETECT_CAMERA_PORT_NAME"] = camera.Port;
                entry["EOS_DETECT_CAMERA_MODEL_ID"] = camera.ModelId;
                list.Add(entry);
            }
            return list;
        }

        public void connectCamera(string inId, bool inSync, Action<EOSError, EOSCamera> inCallback)
        {
            EOSCamera camera = SimulatedCamera.Current();
            if (camera != null && inId == "USBID:" + camera.Port)
            {
                connected = camera;
                EOSCamera.Call(inSync, () => inCallback(new EOSError(EdsError.EDS_ERR_OK), camera));
            }
            else
            {
                EOSCamera.Call(inSync, () => inCallback(new EOSError(EOSCamera.ErrInvalidParameter), null));
            }
        }

        public void disconnectCamera(EOSCamera inCamera, int inOption)
        {
            if (inCamera != null && inCamera == connected)
            {
                inCamera.UILocked = false;
                connected = null;
            }
        }

        public EOSCamera getConnectedCamera() => connected;

        internal void Fire(EOSEvent.EventID inID, object inArg)
        {
            EOSEvent ev = new EOSEvent(inID, inArg);
            foreach (EOSEventListener listener in listeners.ToArray())
            {
                listener(EOSEvent.EventType.EOS_EVENTTYPE_CANONSDK, this, ev);
            }
        }
    }

    public class EOSCamera
    {
        public enum EOSLockType { WirelessSettings }

        internal const uint ErrInvalidParameter = 0x60;

        internal readonly uint ModelId;
        internal readonly string Name;
        internal readonly string Port = "SIM0001";
        internal bool UILocked;
        private readonly string macWifi = NoMac, macWft = NoMac, macEther = NoMac;
        private readonly int evfMode;
        private readonly byte[][] slots = new byte[3][];
        private uint currentNum;
        private const string NoMac = "00:00:00:00:00:00";

        internal EOSCamera(string inSpec)
        {
            foreach (string pair in inSpec.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = (eq < 0 ? pair : pair.Substring(0, eq)).Trim().ToLowerInvariant();
                string value = eq < 0 ? "" : pair.Substring(eq + 1).Trim();
                switch (key)
                {
                    case "model":
                        ModelId = value.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                            ? uint.Parse(value.Substring(2), NumberStyles.HexNumber)
                            : uint.Parse(value);
                        break;
                    case "name": Name = value; break;
                    case "port": Port = value; break;
                    case "wifi": macWifi = value; break;
                    case "wft": macWft = value; break;
                    case "ether": macEther = value; break;
                    case "mode": evfMode = value.ToLowerInvariant() == "video" ? 2 : 0; break;
                    case "slots": slots = new byte[int.Parse(value)][]; break;
                }
            }
        }

        public uint getModelId() => ModelId;

        public EOSProperty getEvfMode() => new EOSProperty(evfMode);

        public EOSData.EOSMacAddressData getMacAddressData()
        {
            return new EOSData.EOSMacAddressData { MacAddress = macWifi, MacAddressWft = macWft, MacAddressEthernet = macEther };
        }

        public void UILock(bool inLock)
        {
            UILocked = inLock;
        }

        public void UIUnlock(EOSLockType inType)
        {
            UILocked = false;
        }

        public void setWftData(int inIndex, bool inSync, byte[] inData, EOSResultCallback inCallback)
        {
            uint err = ErrInvalidParameter;
            if (IsSlot(inIndex) && inData != null)
            {
                slots[inIndex] = (byte[])inData.Clone();
                err = EdsError.EDS_ERR_OK;
            }
            Call(inSync, () => inCallback(new EOSError(err)));
        }

        public void getWftData(int inIndex, bool inSync, EOSDataCallback inCallback)
        {
            byte[] data = IsSlot(inIndex) ? slots[inIndex] : null;
            uint err = data != null ? EdsError.EDS_ERR_OK : ErrInvalidParameter;
            Call(inSync, () => inCallback(new EOSError(err), (byte[])data?.Clone()));
        }

        public void changeWftSettingNumber(int inIndex, bool inSync, EOSResultCallback inCallback)
        {
            uint err = ErrInvalidParameter;
            if (IsSlot(inIndex))
            {
                currentNum = (uint)inIndex + 1;
                err = EdsError.EDS_ERR_OK;
            }
            Call(inSync, () => inCallback(new EOSError(err)));
        }

        // inType is the kind of deletion; the app only asks for 0, clearing the whole slot.
        public void deleteWftSettingNumber(int inType, int inIndex, bool inSync, EOSResultCallback inCallback)
        {
            uint err = ErrInvalidParameter;
            if (IsSlot(inIndex))
            {
                slots[inIndex] = null;
                err = EdsError.EDS_ERR_OK;
            }
            Call(inSync, () => inCallback(new EOSError(err)));
        }

        public EOSProperty getWftNetworkSetInfo() => new EOSProperty(ReadSlots(out _, out _));

        public EOSProperty getWftNetInfo()
        {
            ReadSlots(out EdsNetActInfoArray net, out _);
            return new EOSProperty(net);
        }

        public EOSProperty getWftActInfo()
        {
            ReadSlots(out _, out EdsNetActInfoArray act);
            return new EOSProperty(act);
        }

        internal static void Call(bool inSync, Action inCallback)
        {
            if (inSync)
            {
                inCallback();
            }
            else
            {
                Task.Run(inCallback);
            }
        }

        private bool IsSlot(int inIndex) => inIndex >= 0 && inIndex < slots.Length;

        // Builds the slot list and the net and act lists from the bytes stored in the slots.
        // Net/act numbers are 1-based positions in those lists, 0 for none.
        private EdsNetworkSetInfoArray ReadSlots(out EdsNetActInfoArray outNet, out EdsNetActInfoArray outAct)
        {
            List<EdsNetActInfo> net = new List<EdsNetActInfo>();
            List<EdsNetActInfo> act = new List<EdsNetActInfo>();
            EdsNetworkSetInfo[] sets = new EdsNetworkSetInfo[slots.Length];
            for (int i = 0; i < slots.Length; i++)
            {
                if (!ParseNset(slots[i], out string name, out List<uint> netModes, out List<uint> actModes))
                {
                    continue;
                }
                sets[i].isValid = 1;
                sets[i].setName = name;
                uint[] netNums = Append(net, netModes);
                uint[] actNums = Append(act, actModes);
                sets[i].netInfoNum1 = netNums[0];
                sets[i].netInfoNum2 = netNums[1];
                sets[i].actInfoNum1 = actNums[0];
                sets[i].actInfoNum2 = actNums[1];
            }
            outNet = new EdsNetActInfoArray { dataSetMaxNum = (uint)net.Count, arrayNetActInfo = net.ToArray() };
            outAct = new EdsNetActInfoArray { dataSetMaxNum = (uint)act.Count, arrayNetActInfo = act.ToArray() };
            return new EdsNetworkSetInfoArray { currentNum = currentNum, arrayNetworkSetInfo = sets };
        }

        private static uint[] Append(List<EdsNetActInfo> inList, List<uint> inModes)
        {
            uint[] nums = new uint[2];
            for (int i = 0; i < inModes.Count; i++)
            {
                inList.Add(new EdsNetActInfo { mode = inModes[i] });
                nums[i] = (uint)inList.Count;
            }
            return nums;
        }

        // Reads the Nset of setting bytes: its name, the transfer method of its first two network
        // profiles and the communication mode of its first two sites. False when they do not parse.
        private static bool ParseNset(byte[] inBytes, out string outName, out List<uint> outNetModes, out List<uint> outActModes)
        {
            outName = null;
            outNetModes = null;
            outActModes = null;
            if (inBytes == null || inBytes.Length == 0
                || EdsCfpCreateRefFromUserBuffer(inBytes, out IntPtr root) != ErrorCode.EDS_ERR_OK || root == IntPtr.Zero)
            {
                return false;
            }
            try
            {
                return EdsCfpGetContainer(root, ContainerID.kEdsContainerID_Root_Data, out IntPtr data) == ErrorCode.EDS_ERR_OK && data != IntPtr.Zero
                    && EdsCfpGetContainer(data, ContainerID.kEdsContainerID_Root_Data_Nset, out IntPtr nset) == ErrorCode.EDS_ERR_OK && nset != IntPtr.Zero
                    && NIFParseUtil.GetStringData(nset, ContainerID.kEdsDataID_Nset_snme, out outName) == ErrorCode.EDS_ERR_OK
                    && NIFParseUtil.GetUInt32Data(nset, ContainerID.kEdsDataID_Nset_nwnm, out uint nwnm) == ErrorCode.EDS_ERR_OK
                    && NIFParseUtil.GetUInt32Data(nset, ContainerID.kEdsDataID_Nset_acnm, out uint acnm) == ErrorCode.EDS_ERR_OK
                    && ReadModes(nset, ContainerID.kEdsContainerID_Root_Data_Nset_Nwst, ContainerID.kEdsDataID_Nwst_nmtd, nwnm, out outNetModes)
                    && ReadModes(nset, ContainerID.kEdsContainerID_Root_Data_Nset_Acts, ContainerID.kEdsDataID_Acts_mode, acnm, out outActModes);
            }
            finally
            {
                EdsCfpRelease(root);
            }
        }

        // The value inModeId of the first (at most two) of inCount containers of the array inArrayId.
        private static bool ReadModes(IntPtr inNset, ContainerID inArrayId, ContainerID inModeId, uint inCount, out List<uint> outModes)
        {
            outModes = new List<uint>();
            for (int i = 0; i < Math.Min(inCount, 2); i++)
            {
                if (EdsCfpGetContainerAtIndex(inNset, inArrayId, i, out IntPtr item) != ErrorCode.EDS_ERR_OK || item == IntPtr.Zero
                    || NIFParseUtil.GetUInt32Data(item, inModeId, out uint mode) != ErrorCode.EDS_ERR_OK)
                {
                    return false;
                }
                outModes.Add(mode);
            }
            return true;
        }
    }

    // The USB plug of the simulated camera; see the top of this file.
    public static class SimulatedCamera
    {
        public const string EnvironmentVariable = "ENST_SIM_CAMERA";

        private static readonly object gate = new object();
        private static readonly Dictionary<string, EOSCamera> cameras = new Dictionary<string, EOSCamera>();
        private static bool plugged;
        private static string pluggedSpec;

        public static void Attach(string spec)
        {
            EOSCamera previous = Current();
            lock (gate)
            {
                plugged = true;
                pluggedSpec = spec;
            }
            EOSCamera camera = Current();
            if (previous != null && previous != camera)
            {
                Unplugged(previous);
            }
            EOSCore.getInstance().Fire(EOSEvent.EventID.EOS_EVENTID_DETECTED, EOSCore.getInstance().getDetectCameraList());
        }

        public static void Detach()
        {
            EOSCamera previous = Current();
            lock (gate)
            {
                plugged = true;
                pluggedSpec = null;
            }
            if (previous != null)
            {
                Unplugged(previous);
            }
            EOSCore.getInstance().Fire(EOSEvent.EventID.EOS_EVENTID_DETECTED, EOSCore.getInstance().getDetectCameraList());
        }

        // The camera attached now: the one Attach plugged in, else the one the environment names.
        internal static EOSCamera Current()
        {
            lock (gate)
            {
                string spec = plugged ? pluggedSpec : Environment.GetEnvironmentVariable(EnvironmentVariable);
                if (string.IsNullOrWhiteSpace(spec))
                {
                    return null;
                }
                if (!cameras.TryGetValue(spec, out EOSCamera camera))
                {
                    camera = new EOSCamera(spec);
                    cameras[spec] = camera;
                }
                return camera;
            }
        }

        // Tells the listeners while the camera is still reported connected, then drops the connection.
        private static void Unplugged(EOSCamera inCamera)
        {
            EOSCore core = EOSCore.getInstance();
            core.Fire(EOSEvent.EventID.EOS_EVENTID_DISCONNECTED, inCamera);
            core.disconnectCamera(inCamera, 0);
        }
    }
}
