using Foundation;
using UIKit;

namespace ENST
{
    /// <summary>
    /// UIKit runs the default application class and creates AppDelegate as its delegate.
    /// </summary>
    public class Program
    {
        // This is the main entry point of the application.
        static void Main(string[] args)
        {
            // if you want to use a different Application Delegate class from "AppDelegate"
            // you can specify it here.
            UIApplication.Main(args, null, typeof(AppDelegate));
        }
    }
}
