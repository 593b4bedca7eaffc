// Stands in for MAUI's Mac Catalyst platform layer under the window and its pages: handlers
// without a screen, so that a window's pages appear and disappear, NavigationPage pushes and pops
// finish, and Page.DisplayAlert/DisplayActionSheet/DisplayPromptAsync reach the host dialogs
// (through the keyed dialog delegates MAUI's AlertManager looks up in the window's services).
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;

namespace Stubs
{
    internal static class HostPlatform
    {
        /// <summary>Creates the app's window with a window-scoped MauiContext and gives it a handler.</summary>
        public static void OpenWindow(IApplication app, IServiceProvider services)
        {
            var context = new MauiContext(new WindowServices(services.CreateScope().ServiceProvider));
            IWindow window = app.CreateWindow(new ActivationState(context));
            var handler = new HostWindowHandler();
            handler.SetMauiContext(context);
            window.Handler = handler;
            window.Created();
            window.Activated();
            Console.WriteLine("[host] window up: " + ((window.Content as NavigationPage)?.CurrentPage ?? window.Content)?.GetType().FullName);
        }

        private static void Attach(IView view, IMauiContext context)
        {
            if (view != null && view.Handler == null)
            {
                var handler = new HostPageHandler();
                handler.SetMauiContext(context);
                view.Handler = handler;
            }
        }

        private sealed class HostWindowHandler : WindowHandler
        {
            private static readonly PropertyMapper<IWindow, IWindowHandler> HostMapper = new PropertyMapper<IWindow, IWindowHandler>(Mapper)
            {
                [nameof(IWindow.Content)] = (handler, window) => Attach(window.Content, handler.MauiContext),
            };

            public HostWindowHandler() : base(HostMapper)
            {
            }

            /// <summary>
            /// A bare object stands in for the native window, so nothing is drawn, unlike MAUI's
            /// handler, which creates a UIWindow.
            /// </summary>
            protected override object CreatePlatformElement() => new object();
        }

        /// <summary>A page's handler; for a NavigationPage it finishes each navigation on the main queue.</summary>
        private sealed class HostPageHandler : ViewHandler<IView, object>
        {
            private static readonly CommandMapper<IView, IViewHandler> HostCommands = new CommandMapper<IView, IViewHandler>(ViewCommandMapper)
            {
                ["RequestNavigation"] = (handler, view, args) =>
                {
                    var request = (NavigationRequest)args;
                    foreach (IView page in request.NavigationStack)
                    {
                        Attach(page, handler.MauiContext);
                    }
                    Host.Post(() => ((IStackNavigation)view).NavigationFinished(request.NavigationStack));
                },
            };

            public HostPageHandler() : base(ViewMapper, HostCommands)
            {
            }

            /// <summary>
            /// Pages get a bare object as their platform view, with no native view behind them.
            /// </summary>
            protected override object CreatePlatformView() => new object();
        }

        /// <summary>The window's services plus the dialog delegates, under the keys MAUI looks up.</summary>
        private sealed class WindowServices : IServiceProvider, IKeyedServiceProvider
        {
            private readonly IServiceProvider inner;

            public WindowServices(IServiceProvider inner)
            {
                this.inner = inner;
            }

            public object GetService(Type serviceType) => inner.GetService(serviceType);

            public object GetKeyedService(Type serviceType, object serviceKey)
            {
                switch (serviceKey as string)
                {
                    case "Microsoft.Maui.Controls.DisplayAlert":
                        return new Func<Page, AlertArguments, Task<bool>>(async (page, a) =>
                        {
                            string answer = await HostDialogs.AskAsync(HostDialogKind.Alert, a.Title, a.Message, Buttons(a.Accept, a.Cancel));
                            return answer != null && answer == a.Accept;
                        });
                    case "Microsoft.Maui.Controls.DisplayActionSheet":
                        return new Func<Page, ActionSheetArguments, Task<string>>(async (page, a) =>
                            await HostDialogs.AskAsync(HostDialogKind.ActionSheet, a.Title, null, Buttons(a.Buttons.Prepend(a.Destruction).Append(a.Cancel).ToArray())) ?? a.Cancel);
                    case "Microsoft.Maui.Controls.DisplayPrompt":
                        // Only the title and message reach the dialog; the placeholder, initial
                        // value, length limit, keyboard and button texts of the arguments are
                        // ignored, unlike MAUI's prompt, which shows them.
                        return new Func<Page, PromptArguments, Task<string>>((page, a) =>
                            HostDialogs.AskAsync(HostDialogKind.Prompt, a.Title, a.Message));
                    default:
                        return (inner as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);
                }
            }

            public object GetRequiredKeyedService(Type serviceType, object serviceKey)
            {
                return GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException("No service for " + serviceType + " under " + serviceKey + ".");
            }

            private static List<string> Buttons(params string[] buttons)
            {
                return buttons.Where(b => b != null).ToList();
            }
        }
    }
}
