/*
 * Drives the plugin settings screen. The constructor starts LoadCommand, which reads the Universal
 * Communicator and Bellissimo configurations from their services and copies them into reactive
 * properties on the dispatcher thread. SaveCommand rebuilds both config objects from those
 * properties, checks each connection on the thread pool, persists the configs and closes the
 * router window. When a check fails, a popup lets the user keep the settings anyway. Exceptions
 * from the three commands go to the logger, and the commands and their subscriptions share one
 * CompositeDisposable.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Windows;
using System.Windows.Threading;
using Clients.Bellissimo.Clients;
using Clients.Bellissimo.Models;
using LazyCache;
using Plugin.App.Services;
using Plugin.Sdk.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Views;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Resto.Front.Api.UI;
using Serilog;
using UniversalCommunicatorClientLibrary;
using UniversalCommunicatorClientLibrary.Models;

namespace Plugin.App.Wpf.ViewModels
{
    /// <summary>
    /// Routed under the "Configuration" path segment of HostScreen. IsWaiting and WaitingMessage
    /// report progress while loading and saving.
    /// </summary>
    public class ConfigurationViewModel : ReactiveObject, IRoutableViewModel, IDisposable
    {
        private readonly ILogger _logger;
        private readonly IAppCache _appCache;
        private readonly UniversalCommunicatorPluginConfigurationService _universalCommunicatorConfigurationService;
        private readonly BellissimoPluginConfigurationService _bellissimoPluginConfigurationService;
        private ActionBlock<bool> _checkMenuAccessAction;
        private ActionBlock<bool> _checkOrganizationAccessAction;
        private ActionBlock<bool> _checkUCAccessAction;

        private void CheckMenuAccess(bool obj)
        {
        }

        /// <summary>
        /// Only the start-up run of LoadCommand observes this token.
        /// </summary>
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();

        /// <summary>
        /// Holds the three commands and their ThrownExceptions subscriptions so that Dispose
        /// releases them together.
        /// </summary>
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        /// <summary>
        /// Set to Visible in the constructor before loading starts, and back to Hidden once
        /// Initialize has copied the values.
        /// </summary>
        [Reactive] public Visibility IsWaiting { get; set; } = Visibility.Hidden;

        /// <summary>
        /// Save changes this text to name the connection currently being checked.
        /// </summary>
        [Reactive] public string WaitingMessage { get; set; } = string.Empty;
        
        public ConfigurationViewModel(
            ILogger logger,
            IViewManager viewManager,
            BellissimoPluginConfigurationService bellissimoPluginConfigurationService,
            UniversalCommunicatorPluginConfigurationService universalCommunicatorConfigurationService,
            IAppCache appCache,
            IScreen screen)
        {
            HostScreen = screen;
            _appCache = appCache;
            _logger = logger;
            _bellissimoPluginConfigurationService = bellissimoPluginConfigurationService;
            _universalCommunicatorConfigurationService = universalCommunicatorConfigurationService;
            ViewManager = viewManager;
            IsWaiting = Visibility.Visible;

            SaveCommand = ReactiveCommand.CreateFromObservable(Save).DisposeWith(_disposable);
            // The method group is bound to the router that exists at construction, so HostScreen
            // must already carry its View here or creating the delegate throws.
            CancelCommand = ReactiveCommand.Create(_appRouter.Close).DisposeWith(_disposable);
            LoadCommand = ReactiveCommand.CreateFromObservable(Initialize).DisposeWith(_disposable);

            // Without these subscriptions, a failing command would go to ReactiveUI's default
            // exception handler. Here failures are only logged.
            _disposable.Add(SaveCommand.ThrownExceptions.Subscribe(ErrorLogged));
            _disposable.Add(CancelCommand.ThrownExceptions.Subscribe(ErrorLogged));
            _disposable.Add(LoadCommand.ThrownExceptions.Subscribe(ErrorLogged));
            _checkMenuAccessAction = new ActionBlock<bool>(CheckMenuAccess);
            _checkOrganizationAccessAction = new ActionBlock<bool>(CheckMenuAccess);
            _checkUCAccessAction = new ActionBlock<bool>(CheckMenuAccess);

            // Loading starts as soon as the view model exists and is not awaited, so the
            // constructor returns before the properties are filled.
            LoadCommand.Execute().RunAsync(_tokenSource.Token);
        }
        private void ErrorLogged(Exception ex)
        {
            _logger?.Information(ex, "[Error] Execute command is failed: \r\n{0}", ex.Message);
        }

        [Reactive]
        public ReactiveCommand<Unit, Unit> SaveCommand { get; }

        [Reactive]
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        [Reactive]
        public ReactiveCommand<Unit, Unit> LoadCommand { get; }

        [Reactive] public IViewManager ViewManager { get; }
        [Reactive] public string UniversalCommunicatorToken { get; set; }
        [Reactive] public string UniversalCommunicatorAddress { get; set; }
        [Reactive] public string MenuUrl { get; set; }
        [Reactive] public string MenuToken { get; set; }
        [Reactive] public string OrganizationUrl { get; set; }
        [Reactive] public string OrganizationToken { get; set; }
        [Reactive] public string TerminalId { get; set; }
        [Reactive] public string NotFiscalSource { get; set; }
        [Reactive] public bool FeatureFlag { get; set; }

        /// <summary>
        /// This is null unless HostScreen is an AppRouterScreen with a View. _dispatcher, Close and
        /// Save all depend on it.
        /// </summary>
        private AppRouter _appRouter => (HostScreen as AppRouterScreen)?.View;

        private Dispatcher _dispatcher => _appRouter.Dispatcher;

        public string UrlPathSegment => "Configuration";
        public IScreen HostScreen { get; }

        private IObservable<Unit> Initialize()
        {
            return Observable.StartAsync(async () =>
            {
                // Both Get calls run before the dispatcher switch, so only the property
                // assignments happen on the UI thread.
                var ucConfig = _universalCommunicatorConfigurationService.Get();
                var bellissimoConfig = _bellissimoPluginConfigurationService.Get();
                _dispatcher.Invoke(() =>
                {
                    IsWaiting = Visibility.Visible;

                    UniversalCommunicatorToken = ucConfig.Token;
                    UniversalCommunicatorAddress = ucConfig.Server;
                    // A missing NotFiscalSource becomes an empty string, so the property holds
                    // empty text rather than null. The other values are copied as they are.
                    NotFiscalSource = ucConfig.NotFiscalSource ?? string.Empty;

                    MenuUrl = bellissimoConfig.MenuUrl;
                    MenuToken = bellissimoConfig.MenuToken;

                    OrganizationUrl = bellissimoConfig.OrganizationUrl;
                    OrganizationToken = bellissimoConfig.OrganizationToken;

                    TerminalId = bellissimoConfig.TerminalId;

                    FeatureFlag = ucConfig.FeatureFlag;

                    IsWaiting = Visibility.Hidden;
                });
            }, RxApp.MainThreadScheduler);
        }

        private IObservable<Unit> Save()
        {
            return Observable.StartAsync(async () =>
            {
                // Both configs are built from the current property values before any check, so the
                // catch block saves exactly what was tested.
                var ucConfig = new UniversalCommutatorConfig
                {
                    Token = UniversalCommunicatorToken,
                    Server = UniversalCommunicatorAddress,
                    NotFiscalSource = NotFiscalSource,
                    FeatureFlag = FeatureFlag
                };

                var bellissimoConfig = new BellissimoConfig
                {
                    TerminalId = TerminalId,
                    MenuUrl = MenuUrl,
                    MenuToken = MenuToken,
                    OrganizationUrl = OrganizationUrl,
                    OrganizationToken = OrganizationToken
                };

                try
                {
                    // InvokeAsync returns an operation that wraps the lambda's Task. The first
                    // await yields that Task, and the second waits for it to finish, so exceptions
                    // thrown inside the lambda reach the catch below.
                    await await _dispatcher.InvokeAsync(async () =>
                    {
                        IsWaiting = Visibility.Visible;
                        WaitingMessage = "Проверка подключения к UniversalCommunicator";
                        // Constructing the client serves as the Universal Communicator check, and
                        // any exception from it jumps to the catch. This config is saved before
                        // the Bellissimo check, so it stays saved even if that check fails.
                        await Task.Run(() => new UniversalCommunicatorClient(_logger, ucConfig));
                        _universalCommunicatorConfigurationService.Save(ucConfig);

                        WaitingMessage = "Проверка подключения к сервису Bellissimo";
                        var organizationClient = new OrganizationClient(bellissimoConfig, _logger, _appCache);
                        var menuItemsClient = new MenuItemsClient(bellissimoConfig, _logger, _appCache);
                        var organizationDto = await Task.Run(() => organizationClient.GetOrganization());
                        // The settings count as valid only if an organization is returned and the
                        // menu has at least one item. For example, an empty menu list makes
                        // FirstOrDefault return null, and that throws.
                        if (await Task.Run(() => menuItemsClient.GetMenuItems().FirstOrDefault()) == null || organizationDto == null)
                        {
                            throw new Exception("Не корректные настройки для подключения к сервису Bellissimo");
                        }
                        _bellissimoPluginConfigurationService.Save(bellissimoConfig);
                        _appRouter.Close();
                    });
                }
                catch (Exception ex)
                {
                    // Reached for any exception from the block above. OK saves both configs as
                    // entered and closes. Cancel closes without saving Bellissimo, although the
                    // Universal Communicator config may already have been saved before the
                    // failure.
                    if (ViewManager.ShowOkCancelPopup(
                        "Ошибка в настройках плагина",
                        "При сохранении настроек выявлены проблемы, вы уверены что хотите сохранить текуще настройки?"))
                    {
                        _universalCommunicatorConfigurationService.Save(ucConfig);
                        _bellissimoPluginConfigurationService.Save(bellissimoConfig);
                        _appRouter.Close();
                    }
                    else
                    {
                        _appRouter.Close();
                    }
                }
            }, RxApp.MainThreadScheduler);
        }

        /// <summary>
        /// Releases the commands and subscriptions held in _disposable.
        /// </summary>
        public void Dispose()
        {
            _disposable?.Dispose();
        }
    }
}
