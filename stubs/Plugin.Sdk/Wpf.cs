// Replacement for the maker's plugin SDK: the settings window opened from the plugins menu (WPF).
using System.Reactive.Concurrency;
using System.Reflection;
using System.Threading;
using System.Windows;
using Autofac;
using Plugin.Sdk.Wpf.Services;
using Plugin.Sdk.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Views;
using ReactiveUI;
using Resto.Front.Api.UI;
using Splat;

namespace Plugin.Sdk.Wpf.Views
{
    public class AppRouter : Window
    {
    }
}

namespace Plugin.Sdk.Wpf.ViewModels
{
    public class AppRouterScreen : IScreen
    {
        public AppRouterScreen(AppRouter view) => View = view;

        public RoutingState Router { get; } = new RoutingState();

        public AppRouter View { get; }
    }
}

namespace Plugin.Sdk.Wpf.Services
{
    public class ResourceService
    {
        private readonly ResourceDictionary _theme = new ResourceDictionary();

        public void SetTheme(ResourceDictionary resources) => resources.MergedDictionaries.Add(_theme);
    }
}

namespace Plugin.Sdk.Wpf
{
    internal static class SettingsWindow
    {
        /// <summary>Shows the plugin's view model in its own window, on an STA thread of its own.</summary>
        public static void Show(IContainer container, IViewManager viewManager, Assembly assembly, string title)
        {
            var thread = new Thread(() =>
            {
                Locator.CurrentMutable.RegisterConstant(new ResourceService());
                Locator.CurrentMutable.RegisterViewsForViewModels(assembly);
                var window = new AppRouter { Title = title, Width = 600, Height = 450 };
                RxApp.MainThreadScheduler = new DispatcherScheduler(window.Dispatcher);
                var screen = new AppRouterScreen(window);
                // The scope disposes the view model when the window closes; the container would keep it until the plugin stops.
                using (var scope = container.BeginLifetimeScope())
                {
                    var viewModel = scope.Resolve<IRoutableViewModel>(
                        TypedParameter.From(viewManager), TypedParameter.From<IScreen>(screen));
                    var view = ViewLocator.Current.ResolveView(viewModel);
                    view.ViewModel = viewModel;
                    window.Content = view;
                    window.ShowDialog();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }
    }
}
