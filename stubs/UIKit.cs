// Stands in for Apple's UIKit (the .NET for Mac Catalyst binding): the application entry point,
// the old UIAlertView and the menu builder, only the members the app calls. UIApplication.Main
// runs the plain host (Stubs.Host); a shown UIAlertView is a host dialog (Stubs.HostDialogs)
// whose buttons a test or a line on standard input presses.
using Foundation;

namespace UIKit
{
    public class UIApplication : NSObject
    {
        public static UIApplication SharedApplication { get; } = new UIApplication();

        /// <summary>Runs the host on this thread until standard input closes or SIGINT/SIGTERM.</summary>
        public static void Main(string[] args, Type principalClass, Type delegateClass)
        {
            Stubs.Host.Run(delegateClass);
        }
    }

    public interface IUIAlertViewDelegate
    {
    }

    public class UIButtonEventArgs : EventArgs
    {
        public UIButtonEventArgs(nint buttonIndex)
        {
            ButtonIndex = buttonIndex;
        }

        public nint ButtonIndex { get; }
    }

    public class UIAlertView : NSObject
    {
        private readonly List<string> buttons = new List<string>();

        public string Title { get; set; }

        public string Message { get; set; }

        public event EventHandler<UIButtonEventArgs> Clicked;

        public nint AddButton(string title)
        {
            buttons.Add(title);
            return buttons.Count - 1;
        }

        /// <summary>Prints title and message and opens a host dialog with the added buttons.</summary>
        public void Show()
        {
            new Stubs.HostDialog(Stubs.HostDialogKind.AlertView, Title, Message, () => buttons, answer =>
            {
                int index = buttons.IndexOf(answer);
                if (index < 0)
                {
                    throw new InvalidOperationException("An alert is dismissed only by one of its buttons.");
                }
                Clicked?.Invoke(this, new UIButtonEventArgs(index));
                return true;
            }).Open();
        }
    }

    public interface IUIMenuBuilder
    {
        UIMenuSystem System { get; }

        void RemoveMenu(NSString removedIdentifier);
    }

    public class UIMenuSystem : NSObject
    {
        public void SetNeedsRebuild()
        {
        }
    }

    public enum UIMenuIdentifier
    {
        About,
        Close,
        Edit,
        File,
        Format,
        Help,
        Hide,
        Quit,
        Services,
        View,
        Window,
    }

    public static class UIMenuIdentifierExtensions
    {
        /// <summary>E.g. UIMenuIdentifier.Edit gives "com.apple.menu.edit".</summary>
        public static NSString GetConstant(this UIMenuIdentifier self)
        {
            return new NSString("com.apple.menu." + self.ToString().ToLowerInvariant());
        }
    }
}
