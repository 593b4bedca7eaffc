/*
 * Declares getting and setting clipboard text as a string; setting returns a bool.
 */
namespace ENST
{
    public interface IClipboardUtil
    {
        string GetClipboardString();
        bool SetClipboardString(string value);
    }

}
