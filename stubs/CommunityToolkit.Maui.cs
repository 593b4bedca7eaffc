// Stands in for CommunityToolkit.Maui's popup (the v1-v11 API: settable Size, Close(object),
// ShowPopupAsync returning the Close result), its FileSaver and UseMauiCommunityToolkit. A shown
// popup is a host dialog (Stubs.HostDialogs) whose own buttons, and labels with a tap gesture, a
// test or a line on standard input presses; FileSaver asks the host's save dialog.
using System.Reflection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;
using Stubs;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui.Views
{
    [ContentProperty(nameof(Content))]
    public class Popup : Element
    {
        private View content;
        private TaskCompletionSource<object> result;
        private HostDialog dialog;

        public View Content
        {
            get => content;
            set
            {
                if (content != null)
                {
                    RemoveLogicalChild(content);
                }
                content = value;
                if (value != null)
                {
                    AddLogicalChild(value);
                }
                OnPropertyChanged();
            }
        }

        public Size Size { get; set; }

        /// <summary>Closes the popup; ShowPopupAsync completes with result.</summary>
        public void Close(object result = null)
        {
            dialog?.Close();
            dialog = null;
            Parent = null;
            this.result?.TrySetResult(result);
        }

        internal Task<object> Show(Page page, CancellationToken token)
        {
            Parent = page;
            result = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            token.Register(() => Host.Post(() =>
            {
                if (result.TrySetCanceled(token))
                {
                    Close();
                }
            }));
            dialog = new HostDialog(HostDialogKind.Popup, null, null, () => Controls().Select(c => c.Caption).ToList(), Press) { Popup = this };
            dialog.Open();
            return result.Task;
        }

        /// <summary>Presses the control with this caption; null dismisses the popup as a tap outside it does.</summary>
        private bool Press(string caption)
        {
            if (caption == null)
            {
                Close();
                return false;
            }
            Element control = Controls().First(c => c.Caption == caption).Control;
            if (control is Button button)
            {
                button.SendPressed();
                button.SendReleased();
                button.SendClicked();
            }
            else
            {
                MethodInfo sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic);
                foreach (TapGestureRecognizer tap in ((View)control).GestureRecognizers.OfType<TapGestureRecognizer>())
                {
                    sendTapped.Invoke(tap, new object[] { control, null });
                }
            }
            return false;
        }

        /// <summary>The enabled buttons and tappable labels that are visible, with their captions.</summary>
        private IEnumerable<(Element Control, string Caption)> Controls()
        {
            foreach (Element e in HostDialog.PopupControls(Content))
            {
                if (e is Button { IsEnabled: true } button)
                {
                    yield return (button, button.Text);
                }
                else if (e is Label label && label.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    yield return (label, label.Text);
                }
            }
        }
    }

    public static class PopupExtensions
    {
        /// <summary>Shows the popup; completes with the result it is closed with.</summary>
        public static Task<object> ShowPopupAsync(this Page page, Popup popup, CancellationToken token = default)
        {
            return popup.Show(page, token);
        }
    }
}

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>The toolkit's services need no setting up on this host.</summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder)
        {
            return builder;
        }
    }
}

namespace CommunityToolkit.Maui.Storage
{
    public sealed class FileSaver
    {
        public static FileSaver Default { get; } = new FileSaver();

        /// <summary>
        /// Lets the user choose where to save, starting from initialPath and fileName, and writes
        /// stream there. FilePath is the chosen path, also when it cannot be written (the caller's
        /// own write reports that), or null when the user cancelled.
        /// </summary>
        public async Task<FileSaverResult> SaveAsync(string initialPath, string fileName, Stream stream, CancellationToken cancellationToken = default)
        {
            string path = await HostDialogs.PickSavePathAsync(Path.Combine(initialPath ?? "", fileName));
            if (path != null)
            {
                try
                {
                    using FileStream file = File.Create(path);
                    await stream.CopyToAsync(file, cancellationToken);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    Console.WriteLine("[host] cannot write " + path + ": " + e.Message);
                }
            }
            return new FileSaverResult(path);
        }
    }

    public sealed record FileSaverResult(string FilePath);
}
