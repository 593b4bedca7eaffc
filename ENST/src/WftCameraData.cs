/*
 * Mutable record holding a name, a validity flag, a HasSecondary flag and two pairs of mode
 * strings.
 */
namespace ENST
{
    public class WftCameraData
    {
        public WftCameraData()
        {
        }

        public bool isValid = false;
        public string Name;
        public bool HasSecondary = false;
        public string ActMode1;
        public string NetMode1;
        public string ActMode2;
        public string NetMode2;
    }
}
