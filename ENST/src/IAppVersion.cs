/*
 * Declares one call that returns the application's version as a string.
 */
namespace ENST
{
    public interface IAppVersion
    {
        string GetAppVersionString();
    }
}
