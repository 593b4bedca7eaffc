using System.Reflection;
using ENST;
using Stubs;

namespace ENST.Tests;

/// <summary>
/// Tests that start the program share one process-wide app state, so they run one at a time.
/// </summary>
[CollectionDefinition("App", DisableParallelization = true)]
public class AppCollection
{
}

/// <summary>
/// Starts the program as Program.Main joins it (UIApplication.Main -> AppDelegate -> App) on the
/// host stand-in, with its own user data folder, and stops it (WillTerminate -> App.TerminateApp).
/// </summary>
public sealed class AppSession : IDisposable
{
    public string DataDir { get; }

    private AppSession(string dataDir)
    {
        DataDir = dataDir;
    }

    public static AppSession Start(string dataDir = null)
    {
        dataDir ??= Directory.CreateTempSubdirectory("enst-test-").FullName;
        Environment.SetEnvironmentVariable("ENST_DATA_DIR", dataDir);
        // A new run of the program starts with empty stores, as a new process would.
        DataManager.Instance = (DataManager)Activator.CreateInstance(typeof(DataManager), nonPublic: true);
        Host.Start(typeof(AppDelegate));
        return new AppSession(dataDir);
    }

    public static NavigationPage Navigation => (NavigationPage)Application.Current.Windows[0].Page;

    public static Page CurrentPage => Navigation.CurrentPage;

    /// <summary>Runs work on the app's main thread.</summary>
    public static Task Run(Action work) => Host.InvokeAsync(work);

    public static Task<T> Run<T>(Func<T> work) => Host.InvokeAsync(work);

    /// <summary>
    /// Presses a button (found by name under root) through its own Clicked handlers, once it can
    /// be pressed (a page is disabled while a popup is open).
    /// </summary>
    public static async Task Press(Element root, string buttonName)
    {
        Button button = await Run(() => Find<Button>(root, buttonName));
        await Until(() => button.IsEnabled);
        await Host.InvokeAsync(() => button.SendClicked());
    }

    /// <summary>Types text into the named entry and leaves it, which raises its Unfocused handler (main thread).</summary>
    public static void Enter(Element root, string entryName, string text)
    {
        IView entry = Find<Entry>(root, entryName);
        ((Entry)entry).Text = text;
        entry.IsFocused = true;
        entry.IsFocused = false;
    }

    public static Task Type(Element root, string entryName, string text) => Run(() => Enter(root, entryName, text));

    /// <summary>Waits until a page of this type is on screen and returns it.</summary>
    public static async Task<T> Shown<T>() where T : Page
    {
        await Until(() => CurrentPage is T);
        return (T)await Run(() => CurrentPage);
    }

    /// <summary>A setting with the given name holding one transfer setting and one profile.</summary>
    public static SettingData Setting(string inName)
    {
        var data = new SettingData { Name = inName };
        data.NifData.Data.Nset.SetActs(new ActsBox { Anme = "site" });
        data.NifData.Data.Nset.SetNwst(new NwstBox { Nmme = "net" });
        return data;
    }

    /// <summary>Waits until a dialog other than the already-running alert is open and returns the newest.</summary>
    public static async Task<HostDialog> Dialog()
    {
        for (int i = 0; i < 400; i++)
        {
            HostDialog dialog = HostDialogs.Open.LastOrDefault(d => d.IsOpen && d.Kind != HostDialogKind.AlertView);
            if (dialog != null)
            {
                return dialog;
            }
            await Task.Delay(50);
        }
        throw new TimeoutException("no dialog opened");
    }

    /// <summary>Waits until the condition holds on the main thread.</summary>
    public static async Task Until(Func<bool> condition)
    {
        for (int i = 0; i < 200; i++)
        {
            if (await Host.InvokeAsync(condition))
            {
                return;
            }
            await Task.Delay(50);
        }
        throw new TimeoutException("condition not reached");
    }

    /// <summary>
    /// The element named name under root, looking into the name scopes of nested views too.
    /// </summary>
    public static T Find<T>(Element root, string name) where T : Element
    {
        var pending = new Stack<Element>(new[] { root });
        while (pending.Count > 0)
        {
            Element element = pending.Pop();
            if (Microsoft.Maui.Controls.Internals.NameScope.GetNameScope(element)?.FindByName(name) is T found)
            {
                return found;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                pending.Push(child);
            }
        }
        return root.FindByName<T>(name);
    }

    public void Dispose()
    {
        // The already-running alert (the test host shares its process name with other dotnet
        // processes) is answered only by its button, which would end the process: leave it open.
        foreach (HostDialog dialog in HostDialogs.Open.Where(d => d.Kind != HostDialogKind.AlertView).ToList())
        {
            dialog.Cancel();
        }
        Host.Stop();
    }
}
