// Stands in for the Mac Catalyst application host behind UIApplication.Main: the main thread and
// its run loop. Run (from UIApplication.Main) and Start (for tests, on a background thread) both
// create the app delegate, call FinishedLaunching and BuildMenu, then run the main thread's queue,
// which MAUI uses as its dispatcher (so bound values change and MainThread.* works), until
// Stop, the end of standard input or SIGINT/SIGTERM; the delegate's WillTerminate runs last.
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Foundation;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Dispatching;
using UIKit;

namespace Stubs
{
    public static class Host
    {
        private static MainQueue queue;
        private static Thread startedThread;
        private static bool stopping;
        private static Exception terminateError;

        /// <summary>The app's assembly: the delegate's once the host runs, else the entry assembly.</summary>
        internal static Assembly AppAssembly { get; private set; } = Assembly.GetEntryAssembly();

        /// <summary>The user data folder: $ENST_DATA_DIR if set, else ~/.local/share/ENST.</summary>
        public static string DataDirectory => Environment.GetEnvironmentVariable("ENST_DATA_DIR") is { Length: > 0 } dir
            ? dir
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "ENST");

        /// <summary>The menu builder BuildMenu was given; it records the removed menus.</summary>
        public static HostMenuBuilder MenuBuilder { get; private set; }

        /// <summary>Runs the host on this thread until standard input closes or SIGINT/SIGTERM arrives.</summary>
        internal static void Run(Type delegateType)
        {
            MauiUIApplicationDelegate appDelegate = Launch(delegateType);
            var input = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    HostDialogs.ConsoleLine(line);
                }
                Stop();
            }) { IsBackground = true };
            input.Start();
            using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, RequestStop);
            using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, RequestStop);
            RunLoop(appDelegate);
            ThrowTerminateError();
        }

        /// <summary>Starts the host on a background thread; returns once FinishedLaunching and BuildMenu have run.</summary>
        public static void Start(Type delegateType)
        {
            if (queue != null)
            {
                throw new InvalidOperationException("The host is already running.");
            }
            var launched = new TaskCompletionSource<MauiUIApplicationDelegate>();
            startedThread = new Thread(() =>
            {
                try
                {
                    launched.SetResult(Launch(delegateType));
                }
                catch (Exception e)
                {
                    queue = null;
                    launched.SetException(e);
                    return;
                }
                RunLoop(launched.Task.Result);
            }) { IsBackground = true, Name = "Main thread" };
            startedThread.Start();
            launched.Task.GetAwaiter().GetResult();
        }

        /// <summary>Asks the main thread to call WillTerminate and end; off the main thread, waits for that
        /// (and throws what WillTerminate threw).</summary>
        public static void Stop()
        {
            MainQueue q = queue;
            if (q == null)
            {
                return;
            }
            lock (q)
            {
                if (!stopping)
                {
                    stopping = true;
                    q.Dispatch(q.Complete);
                }
            }
            if (q.IsDispatchRequired && startedThread != null)
            {
                startedThread.Join();
                ThrowTerminateError();
            }
        }

        /// <summary>Runs work on the main thread; the task ends when the work's task does.</summary>
        public static Task InvokeAsync(Func<Task> work)
        {
            return InvokeAsync<object>(async () =>
            {
                await work();
                return null;
            });
        }

        public static Task<T> InvokeAsync<T>(Func<Task<T>> work)
        {
            MainQueue q = queue ?? throw new InvalidOperationException("The host is not running.");
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            bool queued = q.Dispatch(async () =>
            {
                try
                {
                    done.SetResult(await work());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            if (!queued)
            {
                done.SetException(new InvalidOperationException("The host has stopped."));
            }
            return done.Task;
        }

        public static Task InvokeAsync(Action work)
        {
            return InvokeAsync<object>(() =>
            {
                work();
                return Task.FromResult<object>(null);
            });
        }

        public static Task<T> InvokeAsync<T>(Func<T> work)
        {
            return InvokeAsync<T>(() => Task.FromResult(work()));
        }

        /// <summary>Runs work on the main thread and waits for it (inline when there is no host or on the main thread).</summary>
        internal static void RunOnMainThread(Action work)
        {
            MainQueue q = queue;
            if (q == null || !q.IsDispatchRequired)
            {
                work();
                return;
            }
            InvokeAsync(work).GetAwaiter().GetResult();
        }

        /// <summary>Queues work for the main thread (runs it inline when there is no host).</summary>
        internal static void Post(Action work)
        {
            MainQueue q = queue;
            if (q == null)
            {
                work();
            }
            else
            {
                q.Dispatch(work);
            }
        }

        private static void RequestStop(PosixSignalContext context)
        {
            context.Cancel = true;
            Stop();
        }

        private static MauiUIApplicationDelegate Launch(Type delegateType)
        {
            if (queue != null)
            {
                throw new InvalidOperationException("The host is already running.");
            }
            queue = new MainQueue();
            stopping = false;
            terminateError = null;
            AppAssembly = delegateType.Assembly;
            SynchronizationContext.SetSynchronizationContext(new MainContext(queue));
            DispatcherProvider.SetCurrent(HostDispatcherProvider.Instance);
            typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { (Func<bool>)(() => queue?.IsDispatchRequired == false), (Action<Action>)Post });
            HostEssentials.Install();

            var appDelegate = (MauiUIApplicationDelegate)Activator.CreateInstance(delegateType);
            appDelegate.FinishedLaunching(UIApplication.SharedApplication, null);
            MenuBuilder = new HostMenuBuilder();
            appDelegate.BuildMenu(MenuBuilder);
            return appDelegate;
        }

        private static void RunLoop(MauiUIApplicationDelegate appDelegate)
        {
            queue.Run();
            try
            {
                appDelegate.WillTerminate(UIApplication.SharedApplication);
            }
            catch (Exception e)
            {
                terminateError = e;
            }
            queue = null;
            HostDialogs.CloseAll();
        }

        private static void ThrowTerminateError()
        {
            if (terminateError != null)
            {
                ExceptionDispatchInfo.Throw(terminateError);
            }
        }

        /// <summary>The main thread's queue of work, MAUI's dispatcher on the host.</summary>
        private sealed class MainQueue : IDispatcher
        {
            private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
            private readonly Thread thread = Thread.CurrentThread;

            public bool IsDispatchRequired => Thread.CurrentThread != thread;

            public bool Dispatch(Action action)
            {
                try
                {
                    work.Add(action);
                    return true;
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
            }

            public bool DispatchDelayed(TimeSpan delay, Action action)
            {
                Task.Delay(delay).ContinueWith(_ => Dispatch(action));
                return true;
            }

            public IDispatcherTimer CreateTimer() => new QueueTimer(this);

            public void Complete() => work.CompleteAdding();

            /// <summary>Runs queued work until Complete; an exception from work is printed, as it would be logged.</summary>
            public void Run()
            {
                foreach (Action action in work.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("[host] unhandled exception on the main thread: " + e);
                    }
                }
            }
        }

        private sealed class QueueTimer : IDispatcherTimer
        {
            private readonly MainQueue queue;
            private Timer timer;

            public QueueTimer(MainQueue queue)
            {
                this.queue = queue;
            }

            public TimeSpan Interval { get; set; }

            public bool IsRepeating { get; set; } = true;

            public bool IsRunning => timer != null;

            public event EventHandler Tick;

            public void Start()
            {
                Stop();
                TimeSpan interval = Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1);
                timer = new Timer(_ => queue.Dispatch(OnTick), null, interval, IsRepeating ? interval : Timeout.InfiniteTimeSpan);
            }

            public void Stop()
            {
                timer?.Dispose();
                timer = null;
            }

            private void OnTick()
            {
                if (timer == null)
                {
                    return;
                }
                if (!IsRepeating)
                {
                    Stop();
                }
                Tick?.Invoke(this, EventArgs.Empty);
            }
        }

        private sealed class MainContext : SynchronizationContext
        {
            private readonly MainQueue queue;

            public MainContext(MainQueue queue)
            {
                this.queue = queue;
            }

            public override void Post(SendOrPostCallback d, object state) => queue.Dispatch(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => RunOnMainThread(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }

        private sealed class HostDispatcherProvider : IDispatcherProvider
        {
            public static readonly HostDispatcherProvider Instance = new HostDispatcherProvider();

            public IDispatcher GetForCurrentThread() => queue;
        }
    }

    /// <summary>The menu builder given to BuildMenu: it records each removed menu's identifier.</summary>
    public sealed class HostMenuBuilder : IUIMenuBuilder
    {
        public UIMenuSystem System { get; } = new UIMenuSystem();

        public List<string> RemovedMenus { get; } = new List<string>();

        public void RemoveMenu(NSString removedIdentifier)
        {
            RemovedMenus.Add(removedIdentifier.ToString());
        }
    }
}
