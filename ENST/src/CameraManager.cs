using com.canon.eos;

namespace ENST
{
    /// <summary>
    /// CameraManager class to management EOS Camera.
    /// </summary>
    class CameraManager
    {
        /// <summary>
        /// Instantiation CameraManager.
        /// </summary>
        /// <returns></returns>
        private CameraManager()
        {

        }

        /// <summary>
        /// instance object.
        /// </summary>
        private static CameraManager instance = new CameraManager();

        /// <summary>
        /// Gets and sets the value of the Instance property.
        /// </summary>
        /// <value></value>
        public static CameraManager Instance
        {
            get
            {
                return instance;
            }
            set
            {
                // Replacing the instance changes the object every later caller of Instance gets,
                // because all access goes through this one static field.
                instance = value;
            }
        }

        /// <summary>
        /// Whether or not is support camera connected SDK.<br/>
        /// true, support camera connected SDK.<br/>
        /// false, no support camera connected SDK.<br/>
        /// </summary>
        /// <returns></returns>
        public bool isSupportConnectedCamera()
        {
            bool retIsSupport = false;
            // With no camera connected this is null, and the method then reports false.
            EOSCamera? baseCamera = EOSCore.getInstance().getConnectedCamera();
            if (baseCamera != null)
            {
                // The model id is cast to uint so it can be compared with the unsigned case
                // constants in isSupportCamera.
                uint modelID = (uint)(baseCamera.getModelId());
                retIsSupport = isSupportCamera(modelID);
            }

            return retIsSupport;
        }

        /// <summary>
        /// Whether or not is support camera.<br/>
        /// true, support camera.<br/>
        /// false, no support camera.<br/>
        /// </summary>
        /// <param name="inModelID"></param>
        /// <returns></returns>
        public bool isSupportCamera(uint inModelID)
        {
            bool ret = false;

            // Only the model ids listed here are supported; any other id, including zero, gives
            // false.
            switch (inModelID)
            {
                case 0x40000218u:
                    ret = true;
                    break;
                case 0x80000421u:
                    ret = true;
                    break;
                case 0x80000428u:
                    ret = true;
                    break;
                case 0x80000450u:
                    ret = true;
                    break;
                case 0x80000495u:
                    ret = true;
                    break;
                case 0x80000496u:
                    ret = true;
                    break;
                default:
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Whether or not is not support built-in WiFi camera<br/>
        /// true, not support build-in WiFi camera.<br/>
        /// false, neither is not support built-in WiFi camera.<br/>
        /// </summary>
        /// <param name="inModelID"></param>
        /// <returns></returns>
        public bool isNotSupportBuiltInWiFiCamera(uint inModelID)
        {
            bool ret = false;
            // Every id listed here is also listed in isSupportCamera, so this check only narrows
            // the set of supported models.
            switch (inModelID)
            {
                case 0x40000218u:
                    ret = true;
                    break;
                case 0x80000421u:
                    ret = true;
                    break;
                default:
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Whether or not is support only Still mode camera.<br/>
        /// true, support only Still mode camera.<br/>
        /// false, not support only Still mode camera.<br/>
        /// </summary>
        /// <param name="inModelID"></param>
        /// <returns></returns>
        public bool isSupportOnlyStillModeCamera(uint inModelID)
        {
            bool ret = false;
            // Only one model id gives true here; it is also listed in both checks above.
            switch (inModelID)
            {
                case 0x40000218u:
                    ret = true;
                    break;
                default:
                    break;
            }

            return ret;
        }
    }

}
