// Stands in for Microsoft.Maui.MauiUIApplicationDelegate, the app delegate base of MAUI's
// Mac Catalyst layer (only in the Apple builds of Microsoft.Maui.dll). FinishedLaunching builds
// the MauiApp, creates the IApplication from its services and opens its window on the plain
// host (Stubs.HostPlatform).
using Foundation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using UIKit;

namespace Microsoft.Maui
{
    public abstract class MauiUIApplicationDelegate : NSObject
    {
        protected abstract MauiApp CreateMauiApp();

        public virtual bool FinishedLaunching(UIApplication application, NSDictionary launchOptions)
        {
            MauiApp mauiApp = CreateMauiApp();
            IApplication app = mauiApp.Services.GetRequiredService<IApplication>();
            Stubs.HostPlatform.OpenWindow(app, mauiApp.Services);
            return true;
        }

        public virtual void BuildMenu(IUIMenuBuilder builder)
        {
        }

        public virtual void WillTerminate(UIApplication application)
        {
        }
    }
}
