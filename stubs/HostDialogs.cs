// Stands in for the Mac's own dialogs and the person answering them: the file-open and save
// panels, MAUI's page alerts, action sheets and prompts, UIAlertView and the app's popups. Each
// shown dialog is printed and stays open until a test (HostDialogs, HostDialog) or a line on
// standard input answers it; an answer may also be queued for the next dialog of a kind.
using System.Reflection;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;

namespace Stubs
{
    public enum HostDialogKind
    {
        OpenFile,
        SaveFile,
        Prompt,
        Alert,
        ActionSheet,
        Popup,
        AlertView,
    }

    public sealed class HostDialog
    {
        private readonly Func<IReadOnlyList<string>> buttons;
        private readonly Func<string, bool> reply;

        /// <param name="reply">Runs an answer on the main thread; true if the answer closes the dialog.</param>
        internal HostDialog(HostDialogKind kind, string title, string message, Func<IReadOnlyList<string>> buttons, Func<string, bool> reply)
        {
            Kind = kind;
            Title = title;
            Message = message;
            this.buttons = buttons;
            this.reply = reply;
        }

        public HostDialogKind Kind { get; }

        public string Title { get; }

        public string Message { get; }

        /// <summary>The popup shown, for Kind Popup.</summary>
        public Popup Popup { get; internal set; }

        /// <summary>Button captions that Press accepts (for a popup, its visible buttons and tappable labels).</summary>
        public IReadOnlyList<string> Buttons => buttons?.Invoke() ?? Array.Empty<string>();

        /// <summary>Title and message, or for a popup the text of its visible labels.</summary>
        public IReadOnlyList<string> Texts => Popup != null
            ? PopupControls(Popup.Content).OfType<Label>().Select(l => l.Text).ToList()
            : new[] { Title, Message }.Where(t => t != null).ToList();

        public bool IsOpen { get; private set; }

        /// <summary>The path or text typed, or null for cancel (file dialogs and prompts).</summary>
        public void Answer(string text) => Reply(text);

        /// <summary>Presses the button with this caption.</summary>
        public void Press(string button)
        {
            Host.RunOnMainThread(() =>
            {
                if (!Buttons.Contains(button))
                {
                    throw new ArgumentException(Kind + " '" + Title + "' has no button '" + button + "'; it has: " + string.Join(", ", Buttons));
                }
                Reply(button);
            });
        }

        /// <summary>Cancels or dismisses the dialog (a popup closes with no result).</summary>
        public void Cancel() => Reply(null);

        public override string ToString()
        {
            string text = Kind + ": " + string.Join(" / ", Texts);
            return Buttons.Count > 0 ? text + " [" + string.Join("] [", Buttons) + "]" : text;
        }

        internal void Open()
        {
            IsOpen = true;
            HostDialogs.Opened(this);
        }

        internal void Close()
        {
            IsOpen = false;
            HostDialogs.Closed(this);
        }

        private void Reply(string answer)
        {
            Host.RunOnMainThread(() =>
            {
                if (!IsOpen)
                {
                    throw new InvalidOperationException(this + " is no longer open.");
                }
                if (reply(answer))
                {
                    Close();
                }
            });
        }

        /// <summary>Visible elements under a popup's content, in tree order.</summary>
        internal static IEnumerable<Element> PopupControls(Element element)
        {
            if (element == null || element is VisualElement { IsVisible: false })
            {
                yield break;
            }
            yield return element;
            foreach (Element child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
            {
                foreach (Element e in PopupControls(child))
                {
                    yield return e;
                }
            }
        }
    }

    public static class HostDialogs
    {
        private static readonly object Gate = new object();
        private static readonly List<HostDialog> OpenDialogs = new List<HostDialog>();
        private static readonly Dictionary<HostDialogKind, Queue<string>> Queued = new Dictionary<HostDialogKind, Queue<string>>();
        private static TaskCompletionSource<HostDialog> nextOpened = new TaskCompletionSource<HostDialog>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>The dialogs open now, oldest first.</summary>
        public static IReadOnlyList<HostDialog> Open
        {
            get { lock (Gate) return OpenDialogs.ToList(); }
        }

        /// <summary>The dialog opened last of those still open, or null.</summary>
        public static HostDialog Current
        {
            get { lock (Gate) return OpenDialogs.LastOrDefault(); }
        }

        /// <summary>Queues the answer (a path, a text or a button caption; null to cancel) for the next dialog of this kind.</summary>
        public static void Queue(HostDialogKind kind, string answer)
        {
            lock (Gate)
            {
                if (!Queued.TryGetValue(kind, out Queue<string> answers))
                {
                    Queued[kind] = answers = new Queue<string>();
                }
                answers.Enqueue(answer);
            }
        }

        /// <summary>Current, or else the next dialog to open; fails after the timeout (default 30 s).</summary>
        public static async Task<HostDialog> WaitAsync(TimeSpan? timeout = null)
        {
            Task<HostDialog> next;
            lock (Gate)
            {
                if (OpenDialogs.Count > 0)
                {
                    return OpenDialogs[^1];
                }
                next = nextOpened.Task;
            }
            return await next.WaitAsync(timeout ?? TimeSpan.FromSeconds(30));
        }

        /// <summary>The file-open panel: the chosen path, or null if cancelled.</summary>
        public static Task<string> PickOpenPathAsync(string title)
        {
            return AskAsync(HostDialogKind.OpenFile, title, null);
        }

        /// <summary>The save panel, proposing suggestedName: the chosen path, or null if cancelled.</summary>
        internal static Task<string> PickSavePathAsync(string suggestedName)
        {
            return AskAsync(HostDialogKind.SaveFile, "Save As", suggestedName);
        }

        /// <summary>Opens a dialog answered by a text or one of the buttons; null means cancelled.</summary>
        internal static Task<string> AskAsync(HostDialogKind kind, string title, string message, IReadOnlyList<string> buttons = null)
        {
            var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            new HostDialog(kind, title, message, buttons == null ? null : () => buttons, text =>
            {
                answer.TrySetResult(text);
                return true;
            }).Open();
            return answer.Task;
        }

        internal static void Opened(HostDialog dialog)
        {
            Console.WriteLine("[dialog] " + dialog);
            TaskCompletionSource<HostDialog> opened;
            string answer = null;
            bool hasAnswer;
            lock (Gate)
            {
                OpenDialogs.Add(dialog);
                opened = nextOpened;
                nextOpened = new TaskCompletionSource<HostDialog>(TaskCreationOptions.RunContinuationsAsynchronously);
                hasAnswer = Queued.TryGetValue(dialog.Kind, out Queue<string> answers) && answers.TryDequeue(out answer);
            }
            opened.TrySetResult(dialog);
            if (hasAnswer)
            {
                Host.Post(() => Answer(dialog, answer));
            }
        }

        internal static void Closed(HostDialog dialog)
        {
            lock (Gate)
            {
                OpenDialogs.Remove(dialog);
            }
        }

        /// <summary>Forgets the dialogs left open when the host stops.</summary>
        internal static void CloseAll()
        {
            lock (Gate)
            {
                OpenDialogs.Clear();
            }
        }

        /// <summary>
        /// A line typed on standard input answers the current dialog; an empty line cancels it.
        /// A line "@Name" clicks the button named Name on the page on screen, as a user would, a
        /// line "Name=value" types into the entry named Name or chooses in the picker or list named
        /// Name, and a line "?" prints what the page on screen shows.
        /// </summary>
        internal static void ConsoleLine(string line)
        {
            if (line == "?")
            {
                Host.InvokeAsync(() => Console.WriteLine(ScreenText()));
                return;
            }
            if (line.StartsWith('@'))
            {
                Host.InvokeAsync(() => Console.WriteLine(ClickNamedButton(line.Substring(1)) ? "[host] clicked " + line.Substring(1) : "[host] no button " + line.Substring(1)));
                return;
            }
            int equals = line.IndexOf('=');
            if (equals > 0 && line.Take(equals).All(c => char.IsLetterOrDigit(c) || c == '_'))
            {
                Host.InvokeAsync(() => Console.WriteLine(SetNamedControl(line.Substring(0, equals), line.Substring(equals + 1))));
                return;
            }
            HostDialog dialog;
            try
            {
                // A dialog that an earlier line opens may not be up yet.
                dialog = WaitAsync(TimeSpan.FromSeconds(10)).GetAwaiter().GetResult();
            }
            catch (TimeoutException)
            {
                Console.WriteLine("[dialog] none open");
                return;
            }
            try
            {
                Answer(dialog, line.Length == 0 ? null : line);
            }
            catch (Exception e)
            {
                Console.WriteLine("[dialog] " + e.Message);
            }
        }

        /// <summary>The elements of the page on screen, in order.</summary>
        private static List<Element> ScreenElements()
        {
            Page page = Application.Current?.Windows.FirstOrDefault()?.Page;
            page = (page as NavigationPage)?.CurrentPage ?? page;
            var elements = new List<Element>();
            var pending = new Stack<Element>();
            pending.Push(page);
            while (pending.Count > 0)
            {
                Element element = pending.Pop();
                if (element == null || (element is VisualElement visual && !visual.IsVisible))
                {
                    continue;
                }
                elements.Add(element);
                foreach (Element child in ((IElementController)element).LogicalChildren.Reverse())
                {
                    pending.Push(child);
                }
            }
            return elements;
        }

        private static bool ClickNamedButton(string name)
        {
            foreach (Element element in ScreenElements())
            {
                if (Microsoft.Maui.Controls.Internals.NameScope.GetNameScope(element)?.FindByName(name) is Button button && button.IsEnabled)
                {
                    button.SendClicked();
                    return true;
                }
            }
            return false;
        }

        /// <summary>The x:Name of each element on screen, from the name scopes of the page and its views.</summary>
        private static Dictionary<Element, string> ScreenNames(List<Element> elements)
        {
            FieldInfo registered = typeof(NameScope).GetField("_names", BindingFlags.Instance | BindingFlags.NonPublic);
            var names = new Dictionary<Element, string>();
            foreach (Element element in elements)
            {
                if (NameScope.GetNameScope(element) is NameScope scope)
                {
                    foreach (KeyValuePair<string, object> name in (Dictionary<string, object>)registered.GetValue(scope))
                    {
                        if (name.Value is Element named)
                        {
                            names[named] = name.Key;
                        }
                    }
                }
            }
            return names;
        }

        /// <summary>What a user would read on the page on screen: labels, buttons, entries, picks and list rows, with their x:Name.</summary>
        private static string ScreenText()
        {
            List<Element> elements = ScreenElements();
            Dictionary<Element, string> names = ScreenNames(elements);
            var lines = new List<string> { "[screen] " + elements.FirstOrDefault()?.GetType().FullName };
            foreach (Element element in elements)
            {
                string name = names.TryGetValue(element, out string found) ? found + ": " : "";
                switch (element)
                {
                    case Label label when !string.IsNullOrEmpty(label.Text):
                        lines.Add("  " + label.Text.Replace("\n", " | "));
                        break;
                    case Button button:
                        lines.Add("  [" + button.Text + "]" + (found != null ? " @" + found : "") + (button.IsEnabled ? "" : " (off)"));
                        break;
                    case Entry entry:
                        lines.Add("  " + name + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text));
                        break;
                    case Picker picker:
                        lines.Add("  " + name + "<" + (picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "") + ">");
                        lines.AddRange(picker.Items.Select((item, i) => "    #" + (i + 1) + " " + item));
                        break;
                    case ListView list when list.ItemsSource != null:
                        lines.Add("  " + name.TrimEnd());
                        int row = 0;
                        foreach (object item in list.ItemsSource)
                        {
                            lines.Add("    #" + ++row + " " + RowText(list, item) + (item == list.SelectedItem ? " (selected)" : ""));
                        }
                        break;
                }
            }
            return string.Join("\n", lines);
        }

        /// <summary>A list row as shown: a text cell's text, or the texts of a view cell's labels.</summary>
        private static string RowText(ListView list, object item)
        {
            var cell = (Cell)list.ItemTemplate.CreateContent();
            cell.BindingContext = item;
            IEnumerable<string> texts = cell is TextCell text
                ? new[] { text.Text }
                : HostDialog.PopupControls(((ViewCell)cell).View).OfType<Label>().Select(l => l.Text);
            return string.Join("  ", texts.Where(t => !string.IsNullOrEmpty(t))).Replace("\n", " | ");
        }

        /// <summary>
        /// As a user would: types value into the named entry and leaves it, or chooses the item of
        /// the named picker, or taps the row of the named list, shown as value ("#N": the N-th).
        /// </summary>
        private static string SetNamedControl(string name, string value)
        {
            List<Element> elements = ScreenElements();
            Dictionary<Element, string> names = ScreenNames(elements);
            Element control = elements.FirstOrDefault(e => e is Entry or Picker or ListView && names.GetValueOrDefault(e) == name);
            if (control == null)
            {
                return "[host] no entry, picker or list " + name;
            }
            if (!((VisualElement)control).IsEnabled)
            {
                return "[host] " + name + " is off";
            }
            if (control is Entry entry)
            {
                entry.Text = value;
                ((IView)entry).IsFocused = true;
                ((IView)entry).IsFocused = false;
                return "[host] typed into " + name;
            }
            var list = control as ListView;
            List<string> items = control is Picker picker
                ? picker.Items.ToList()
                : list.ItemsSource?.Cast<object>().Select(item => RowText(list, item)).ToList() ?? new List<string>();
            int index = value.StartsWith('#') && int.TryParse(value.Substring(1), out int n) && n >= 1 && n <= items.Count ? n - 1 : items.IndexOf(value);
            if (index < 0)
            {
                return "[host] " + name + " has no item " + value;
            }
            if (list != null)
            {
                list.NotifyRowTapped(index, null);
            }
            else
            {
                ((Picker)control).SelectedIndex = index;
            }
            return "[host] chose " + items[index] + " in " + name;
        }

        private static void Answer(HostDialog dialog, string answer)
        {
            if (answer == null)
            {
                dialog.Cancel();
            }
            else if (dialog.Buttons.Count > 0)
            {
                dialog.Press(answer);
            }
            else
            {
                dialog.Answer(answer);
            }
        }
    }
}
