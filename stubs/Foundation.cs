// Stands in for Apple's Foundation framework (the .NET for Mac Catalyst binding): only the
// members the app calls. The main bundle's Info.plist values come from the app assembly's
// version, and the OS version reported is macOS 15.0.
namespace Foundation
{
    public class NSObject
    {
    }

    public class NSString : NSObject
    {
        private readonly string value;

        public NSString(string value)
        {
            this.value = value;
        }

        public override string ToString() => value;
    }

    public class NSDictionary : NSObject
    {
        private readonly Dictionary<string, NSObject> values;

        internal NSDictionary(Dictionary<string, NSObject> values)
        {
            this.values = values;
        }

        public NSObject this[string key] => values.TryGetValue(key, out NSObject value) ? value : null;
    }

    public class NSBundle : NSObject
    {
        public static NSBundle MainBundle { get; } = new NSBundle();

        /// <summary>CFBundleVersion is the app assembly's version, e.g. "1.0.0.0".</summary>
        public NSDictionary InfoDictionary => new NSDictionary(new Dictionary<string, NSObject>
        {
            ["CFBundleVersion"] = new NSString(Stubs.Host.AppAssembly.GetName().Version?.ToString() ?? "0.0.0.0"),
        });
    }

    public struct NSOperatingSystemVersion
    {
        public nint Major;
        public nint Minor;
    }

    public class NSProcessInfo : NSObject
    {
        public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo();

        public NSOperatingSystemVersion OperatingSystemVersion => new NSOperatingSystemVersion { Major = 15, Minor = 0 };
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
