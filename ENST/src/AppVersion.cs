/*
 * Builds the app's display version text by combining the main bundle's CFBundleVersion value with
 * the build number from Build.
 */
using System;
using Foundation;

namespace ENST
{
    public class AppVersion : IAppVersion
    {
        public AppVersion()
        {
        }

        public string GetAppVersionString()
        {
            // The value is read from the bundle's Info dictionary on every call and is not cached.
            NSObject bundleVersion = NSBundle.MainBundle.InfoDictionary["CFBundleVersion"];

            // Example: bundle version 1.0 and build 5 give "Ver.1.0 (Build:5)".
            return String.Format("Ver.{0} (Build:{1})", bundleVersion, Build.BuildNumber);
        }

    }
}
