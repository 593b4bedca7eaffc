/*
 * UIKit application delegate that builds the MAUI app, warns when another process with the same
 * name is already running, hands termination on to App.TerminateApp, and removes the standard
 * menus from the menu bar. The duplicate check runs in FinishedLaunching, before the base launch
 * logic. The alert it shows ends the whole process when its button is clicked.
 */
using System.Threading.Tasks;
using Foundation;
using Microsoft.Maui;
using Microsoft.Maui.Hosting;
using UIKit;

namespace ENST
{
    [Register ("AppDelegate")]
	public class AppDelegate : MauiUIApplicationDelegate, IUIAlertViewDelegate
	{
        NSObject globalEventMonitor;
        NSObject localEventMonitor;
        protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();

        public override bool FinishedLaunching(UIApplication application, NSDictionary launchOptions)
        {
            // Counts the processes that share this one's name. The current process is among them,
            // so a count above one means another copy is running.
            var procs = System.Diagnostics.Process.GetProcessesByName(System.Diagnostics.Process.GetCurrentProcess().ProcessName);
            if (procs.Length > 1)
            {
                // Show_Alert is not awaited, so the base delegate goes on starting up while the
                // alert is on screen.
                Show_Alert();
            }

            return base.FinishedLaunching(application, launchOptions);
        }

        async Task<bool> Show_Alert()
        {
            var alert = new UIAlertView();

            alert.Message = Resources.COMMON_Msg_ENST_Already_Running;
            alert.Title = Resources.Application_Name;
            alert.AddButton("OK");
            // Any button press ends the process with exit code 0, so the duplicate copy stops once
            // the alert is dismissed.
            alert.Clicked += (object s, UIButtonEventArgs ev) =>
            {
                System.Console.WriteLine();
                System.Environment.Exit(0);
            };

            alert.Show();

            return true;
        }

        public override void WillTerminate(UIApplication application)
        {
            base.WillTerminate(application);
            // Runs only after the base handler has processed termination.
            App.TerminateApp();
        }

        public override void BuildMenu(IUIMenuBuilder builder)
        {

            var version = Foundation.NSProcessInfo.ProcessInfo.OperatingSystemVersion;
            // Menus are removed only when the reported OS major version is 12 or more. Below that,
            // base.BuildMenu is not called either and the builder is left untouched.
            if (version.Major >= 12)
            {
                base.BuildMenu(builder);

                builder.RemoveMenu(UIMenuIdentifier.Edit.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.File.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.View.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.Format.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.Window.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.Help.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.Services.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.About.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.Hide.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.Quit.GetConstant());
                builder.RemoveMenu(UIMenuIdentifier.Close.GetConstant());
                // Marks the system menu for rebuilding so the removals above take effect.
                builder.System.SetNeedsRebuild();

            }
        }


	}
}
