/*
 * Runs a WPF/Prism desktop UI that works alongside a background service reached through
 * _solsalixService. OnStartup may relaunch the process with runtime diagnostics turned off, lets
 * only one UI instance carry on, hooks the global exception handlers and then hands over to Prism,
 * which builds the window through CreateShell unless "nowindow" was passed. ResolveStartupServices
 * creates services in a set order and wires log level, theme and scan events. The remaining
 * handlers turn event-aggregator and service signals into window opening and closing, modal
 * navigation, theme switching and process exit. ClearAllViews tears the window down on close so a
 * later open request builds a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using PelvaZo.Automation;
using PelvaZo.Core;
using PelvaZo.Core.Enums;
using PelvaZo.Core.Events;
using PelvaZo.Core.Interfaces;
using PelvaZo.Core.Models;
using PelvaZo.Data.Extensions;
using PelvaZo.Dialogs;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Interfaces;
using PelvaZo.Logging;
using PelvaZo.Models;
using PelvaZo.Models.NotificationModels;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Exceptions;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Notifications;
using PelvaZo.UICommon;
using PelvaZo.Views;
using Microsoft.Extensions.DependencyInjection;
using Prism.DryIoc;
using Prism.Ioc;
using Draberia.UI.TrayNotification.Extensions;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using PelvaZo.Tray.Interfaces;
using Draberia.Protection.Interop;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using static PelvaZo.Enums.Enums;

namespace PelvaZo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Drives IIrisService runs. ResolveStartupServices starts it at 5 seconds, and
        /// IrisTimer_Tick resets it to one minute after each run.
        /// </summary>
        private readonly DispatcherTimer _irisTimer = new DispatcherTimer();
        /// <summary>
        /// SetLogLevel moves this switch between Information and Debug as the service's log level
        /// changes.
        /// </summary>
        private readonly LoggingLevelSwitch _loggingLevelSwitch = new LoggingLevelSwitch(Serilog.Events.LogEventLevel.Information)
        {
            MinimumLevel = Serilog.Events.LogEventLevel.Information
        };

        private IMBAMService _solsalixService;
        private Microsoft.Extensions.Logging.ILogger _logger;
        private IEventAggregator _eventAggregator;
        private IRegionManager _regionManager;
        private ITrayService _trayService;
        private IHistoryService _historyService;
        private IUnsubscriptionService _unsubscriptionService;
        private IMBSettings _settings;
        private IPoliciesService _policiesService;
        private ILicenseService _licenseService;
        private IOSFacilities _osFacilities;
        private IMemoryService _memoryService;
        private IUpdateService _updateService;

        private ISecurityAdvisorService _securityAdvisorService;
        private IAmplitudeService _amplitudeService;
        private IThemeService _themeService;
        private SingleInstanceService _singleInstanceService;
        /// <summary>
        /// A new GUID is assigned each time the window is shown from a closed state, so each open
        /// gets its own session id.
        /// </summary>
        private string _mainUISessionID;

        /// <summary>
        /// The last license state seen by OnLicenseStatePremiumChanged, used to spot the move from
        /// trial to licensed.
        /// </summary>
        private _LicenseStateEnum _licenseState;
        /// <summary>
        /// Set from the "nowindow" argument before Prism builds the shell; it makes CreateShell
        /// return null.
        /// </summary>
        private bool _noWindow;
        /// <summary>
        /// True between OnMainWindowOpened and OnMainWindowClosed. It decides whether an open
        /// request shows or only activates the window, whether a UI update may restart at once, and
        /// whether a theme change updates the title bar.
        /// </summary>
        private bool _isWindowOpen;
        /// <summary>
        /// Used as an Interlocked flag: 0 while running, 1 once ExitApp has begun its teardown.
        /// </summary>
        private int _isAppExiting;

        /// <summary>
        /// Kept so OnArgumentsReceived can show the critical reboot prompt.
        /// </summary>
        private ComputerRebootNotifier _computerRebootNotifier;
        private IUpdatedUiNotifier _updatedUiNotifier;
        private IDbIntegrityService _dbIntegrityService;
        public App()
        {
            // Installs the crash handler with false as early as possible;
            // UpdateSentryConfiguration passes true later unless verbose logging or beta updates
            // are on.
            SentrySdkExtensions.SetupCrashHandler(false);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // The process keeps running after its last window closes and ends only through
            // Shutdown or the explicit exit calls.
            Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // When this returns true a relaunched copy has been started and this process is
            // shutting down, so all later startup work is skipped.
            if (DisableRuntimeDiagnostics(e.Args))
            {
                return;
            }
            try
            {
                // Only the instance for which CreateServerOrStartListen returns true goes on; any
                // other disposes the service and exits with code 0.
                _singleInstanceService = new SingleInstanceService();
                if (_singleInstanceService.CreateServerOrStartListen())
                {
                    // The three global exception handlers are hooked only in the instance that
                    // carries on.
                    Current.DispatcherUnhandledException += CurrentDispatcherUnhandledException;
                    AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
                    TaskScheduler.UnobservedTaskException += TaskSchedulerUnobservedTaskException;
                }
                else
                {
                    _singleInstanceService.Dispose();
                    Environment.Exit(0);
                }
            }
            catch (InvalidOperationException)
            {
                // Too many instances are opened
                MessageBox.Show("Too many UI instances started !");
                // Exits with code 0 even in this error case.
                Environment.Exit(0);
            }
            catch (Exception)
            {
                // After the message the exception is rethrown, so startup fails instead of
                // continuing without single-instance handling.
                MessageBox.Show("Fatal error during startup", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                throw;
            }

            // This check has to be made before Windows instantiate the shell
            if (e.Args.Contains("nowindow"))
            {
                _noWindow = true;
            }

            // Lets OnTimeChanged clear cached time-zone data and tell subscribers about the
            // change.
            SystemEvents.TimeChanged += OnTimeChanged;

            try
            {
                // Prism's startup runs here, including CreateShell. NotifyInitializationCompleted
                // is reached only if that finishes without throwing; a service-not-responding
                // failure shows the dialog instead and skips the notification.
                base.OnStartup(e);
                _singleInstanceService.NotifyInitializationCompleted();
            }
            catch (SolsalixServiceNotRespondingException exception)
            {
                ShowSolsalixServiceNotRespondingDialog(exception);
            }
        }

        private void UpdateSentryConfiguration()
        {
            // Verbose service logging or beta-channel updates select false; every other case
            // selects true.
            if (_solsalixService.LogLevel == _SCLogLevel.LOGLEVEL_VERBOSE || _updateService.BetaChannelUpdates)
            {
                SentrySdkExtensions.SetupCrashHandler(false);
                return;
            }

            SentrySdkExtensions.SetupCrashHandler(true);
        }

        protected override Window CreateShell()
        {
            // With "nowindow" no shell is built; OnMainWindowOpenRequested creates one later
            // through CreateShell.
            if (_noWindow)
            {
                return null;
            }

            try
            {
                // Reading the property acts as a probe of the service connection. If it throws,
                // Connect is called before the window is built.
                _ = _solsalixService.TryAccessSolsalixController;
            }
            catch (Exception)
            {
                _solsalixService.Connect();
            }

            // Intercept MainWindow and setup listener to clear all views when closing
            var mainWindow = Container.Resolve<MainWindow>();
            _regionManager = Container.Resolve<IRegionManager>();

            // Weak handlers keep App from holding the window alive once ClearAllViews drops it.
            // Closing tears the views down, and Closed and Activated are republished as aggregator
            // events.
            WeakEventManager<MainWindow, EventArgs>.AddHandler(mainWindow, "Closing", (_, _) => ClearAllViews());
            WeakEventManager<MainWindow, EventArgs>.AddHandler(mainWindow, "Closed", (_, _) => _eventAggregator.GetEvent<MainWindowClosed>().Publish());
            WeakEventManager<MainWindow, EventArgs>.AddHandler(mainWindow, "Activated", (_, _) => _eventAggregator.GetEvent<MainWindowActivated>().Publish());

            // Regions declared in the window register with this manager; ClearAllViews detaches it
            // again.
            RegionManager.SetRegionManager(mainWindow, _regionManager);
            return mainWindow;
        }

        /// <summary>
        /// Creates services in a fixed order. Results assigned to _ are resolved only so that they
        /// exist from startup. IAEService must come before the license check, Connect must run
        /// before LogLevel is read, and _osFacilities must be set before InitializeNotifications
        /// uses it.
        /// </summary>
        private void ResolveStartupServices()
        {
            _eventAggregator = Container.Resolve<IEventAggregator>();
            _logger = Container.Resolve<ILoggerFactory>().CreateLogger<App>();
            _solsalixService = Container.Resolve<IMBAMService>();
            _ = Container.Resolve<ITelemetryService>();
            // Needs to be created before license check
            _ = Container.Resolve<IAEService>();
            _ = Container.Resolve<IARWService>();
            _ = Container.Resolve<ICleanService>();
            _ = Container.Resolve<ICloudService>();
            _licenseService = Container.Resolve<ILicenseService>();
            _ = Container.Resolve<ILogService>();
            _policiesService = Container.Resolve<IPoliciesService>();
            _ = Container.Resolve<IScannerController>();
            _ = Container.Resolve<IScanService>();
            _updateService = Container.Resolve<IUpdateService>();
            _ = Container.Resolve<ISPService>();
            _ = Container.Resolve<IRTPService>();
            _ = Container.Resolve<IMWACService>();
            _ = Container.Resolve<IMBSettings>();
            _historyService = Container.Resolve<IHistoryService>();
            _ = Container.Resolve<IVPNService>();
            _ = Container.Resolve<IFileDialogService>();
            _memoryService = Container.Resolve<IMemoryService>();
            _unsubscriptionService = Container.Resolve<IUnsubscriptionService>();
            _settings = Container.Resolve<IMBSettings>();

            // Connects before SetLogLevel and UpdatedUiNotifier rely on the service.
            _solsalixService.Connect();

            _updatedUiNotifier = Container.Resolve<UpdatedUiNotifier>();

            // Applies the current level once, then follows later changes through the
            // LogLevelChanged event.
            SetLogLevel(_solsalixService.LogLevel);
            _solsalixService.LogLevelChanged += SetLogLevel;
            _osFacilities = Container.Resolve<IOSFacilities>();
            _dbIntegrityService = Container.Resolve<IDbIntegrityService>();
            // Falls back to "en-US" when the policy has no display language.
            TranslationService.LanguageCode = _policiesService.DisplayLanguage ?? "en-US";
            TranslationService.WidenStrings = _settings.GetModel<Services.Dto.ApplicationSettings>().WidenStrings;

            //This ensures that all database migrations are applied. Migrations will work when executed by us in CI, but
            //there's a code signing issue. Ensuring DatabaseCreated on startup is a work around as the app needs to be signed by the driver.
            Container.EnsureDatabaseCreated();

            // Default and notification settings are configured only after the database exists.
            Container.Resolve<IDefaultSettingsConfigurationService>().Configure();
            Container.Resolve<INotificationsSettingsService>().Configure();

            Container.Resolve<IAmplitudeApi>().Configure();
            _amplitudeService = Container.Resolve<IAmplitudeService>();
            _amplitudeService.Configure();
            Container.ResolveAdvisorServices();
            Container.Resolve<ITrayNotificationTelemetryService>();
            // Resolves the notifiers; this needs _osFacilities for the safe-mode check.
            InitializeNotifications();

            // Scan state and phase subscriptions are wired before the tray service is resolved.
            SubscribeToScanEvents();

            //Tray Icon Needs to be loaded after license check & notifications configure
            _trayService = Container.Resolve<ITrayService>();
          
            // Resolved only for its side effects at startup.
            Container.Resolve<IIrisTargetService>();

            _themeService = Container.Resolve<IThemeService>();
            // Theme changes swap resource dictionaries through OnThemeChanged.
            _themeService.SystemThemeChanged += OnThemeChanged;

            // The first Iris run comes 5 seconds after this point.
            _irisTimer.Tick += IrisTimer_Tick;
            _irisTimer.Interval = TimeSpan.FromSeconds(5);
            _irisTimer.Start();
        }

        /// <summary>
        /// Resolving each notifier creates it. ComputerRebootNotifier is kept in a field for later
        /// use.
        /// </summary>
        private void InitializeNotifications()
        {
            Container.ResolveNotificationService();
            Container.Resolve<INotificationsManager>();
            Container.Resolve<IWindowsNotificationsFilterService>();

            // The protection notification model is skipped in Windows safe mode.
            if (!_osFacilities.IsSafeMode())
            {
                Container.Resolve<ProtectionNotificationModel>();
            }
            Container.Resolve<ScanNotificationModel>();
            Container.Resolve<VPNNotificationModel>();
            Container.Resolve<LicenseNotifier>();
            Container.Resolve<ScanReminderNotifier>();
            Container.Resolve<UpdateNotifier>();
            Container.Resolve<SecurityAdvisorNotifier>();
            Container.Resolve<ScanNewDownloadsNotifier>();
            Container.Resolve<TrialLifecycleNotifier>();
            Container.Resolve<TrialResetNotifier>();
            Container.Resolve<WelcomeToMb5Notifier>();
            _computerRebootNotifier = Container.Resolve<ComputerRebootNotifier>();
        }

        /// <summary>
        /// StartupLicenseCheck works as a one-shot flag: when set, the license is checked and the
        /// flag is cleared, so later startups skip the check until it is set again.
        /// </summary>
        private void HandleStartupLicenseCheck()
        {
            // this needs to be done at app startup (and startup only since we are dealing with offline activation)
            var settings = Container.Resolve<IMBSettings>();
            var appSettings = settings.GetModel<PelvaZo.Services.Dto.ApplicationSettings>();

            if (appSettings.StartupLicenseCheck)
            {
                _licenseService.Check();
                // The lambda's settings parameter is the ApplicationSettings model, not the outer
                // IMBSettings variable.
                settings.AddOrUpdate<Services.Dto.ApplicationSettings>(settings => settings.StartupLicenseCheck = false);
            }
        }

        private void OnExitUIRequested(ExitCodes exitCode)
        {
            // Exits only when the tamper-protection prompt passes and the assistant stops the
            // service. Otherwise the UI keeps running, and keeps its single-instance server.
            if (!TamperProtectionUtils.TamperProtectionLock(Container.Resolve<IPoliciesService>(),
                Container.Resolve<IDialogService>(), Bits.TAMPERPROTECTION_EXIT)
            && _osFacilities.RunDraberiaAssistant("--StopService"))
            {
                // The single-instance server is released before ExitApp begins the shutdown.
                _singleInstanceService.Dispose();
                _logger.Info($"{CommonStrings.ProgramName} shutting down.");
                ExitApp(exitCode);
            }
        }

        /// <summary>
        /// Only a real MainWindow is closed and reported. When MainWindow is a dialog window or
        /// null, nothing happens and no telemetry event is sent.
        /// </summary>
        private void OnMainWindowCloseRequested(CloseReason reason)
        {
            if (MainWindow is MainWindow)
            {
                MainWindow.Close();
                _amplitudeService.AddEvent("Close PELVAZO",
                     new AmplitudeEventProperties { Source = reason.ToString() });
            }
        }

        private void OnMainWindowClosed()
        {
            // Lets the next open request show the window again instead of only activating it.
            _isWindowOpen = false;
        }

        private void OnMainWindowOpened()
        {
            // Checks the update status each time the window opens, before it is marked open.
            _updatedUiNotifier.CheckAndShowUpdateStatus();

            _isWindowOpen = true;
            // Matches the title bar to the current theme.
            _osFacilities.SetImmersiveDarkMode(_themeService.Theme, MainWindow);
        }

        /// <summary>
        /// Handles three cases: a dialog window only gets activated; a closed window is shown and
        /// announced; an open one is restored and activated. In the last two cases the payload's
        /// navigation is applied afterwards.
        /// </summary>
        private void OnMainWindowOpenRequested(IMainWindowNavigationPayload payload)
        {
            // Dialogs has their own thread
            if (MainWindow is Dialogs.DialogWindow)
            {
                MainWindow.Activate();
                return;
            }

            // MainWindow is null after ClearAllViews or when started with "nowindow", so a fresh
            // shell is built.
            if (!(MainWindow is MainWindow))
            {
                MainWindow = CreateShell();
            }

            // Only a show from the closed state sends the "Open" telemetry event, creates a new
            // session id and publishes MainWindowOpened.
            if (!_isWindowOpen)
            {
                _amplitudeService.AddEvent("Open PELVAZO",
                    new AmplitudeEventProperties { Source = payload.OpenReason.ToString() });
                MainWindow.Show();
                MainWindow.Activate();
                _mainUISessionID = Guid.NewGuid().ToString();
                _eventAggregator.GetEvent<MainWindowOpened>().Publish();
            }
            else
            {
                // An open but minimized window is restored before it is activated.
                if (MainWindow.WindowState == WindowState.Minimized)
                {
                    MainWindow.WindowState = WindowState.Normal;
                }
                MainWindow.Activate();
            }

            // Runs after the window is visible, so modal or page events have a live window to act
            // on.
            HandleMainWindowNavigationPayload(payload);
        }

        /// <summary>
        /// Typed modal payloads are checked first, and the first match publishes and returns.
        /// Otherwise each navigation key is checked on its own, so {"ShowDashboard": true,
        /// "UpdateCheckRequested": true} publishes both a dashboard navigation and an update check.
        /// </summary>
        private void HandleMainWindowNavigationPayload(IMainWindowNavigationPayload payload)
        {
            if (payload is IMainWindowOpenEventPayload<PrimaryModalType> primaryModalEvent)
            {
                _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(primaryModalEvent.ModalType, primaryModalEvent.NavigationParameters);
                return;
            }
            if (payload is IMainWindowOpenEventPayload<SecondaryModalType> secondaryModalEvent)
            {
                _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(secondaryModalEvent.ModalType, secondaryModalEvent.NavigationParameters);
                return;
            }

            if (payload is IMainWindowOpenEventPayload<TertiaryModalType> tertiaryModalEvent)
            {
                _eventAggregator.GetEvent<DisplayTertiaryModalEvent>().Publish(tertiaryModalEvent.ModalType, tertiaryModalEvent.NavigationParameters);
                return;
            }
            if (payload.NavigationParameters is not null)
            {
                // hacktastic special handling of navigation requests until
                // we generate them through wpf routing instead of events
                if (payload.NavigationParameters.TryGetValue("ShowDashboard", out bool showDashboard)
               && showDashboard)
                {
                    _eventAggregator.GetEvent<MainContentRegionNavigationRequested>()
                        .Publish(IMainContentRegionNavigationParams.Dashboard);
                }
                if (payload.NavigationParameters.TryGetValue("ShowSettingsPage", out SettingsPage settingsPage))
                {
                    _eventAggregator.GetEvent<MainContentRegionNavigationRequested>()
                        .Publish(IMainContentRegionNavigationParams.Settings(settingsPage));
                }
                if (payload.NavigationParameters.TryGetValue("UpdateCheckRequested", out bool updateCheckRequested)
                    && updateCheckRequested)
                {
                    _eventAggregator.GetEvent<CheckForUpdatesEvent>()
                        .Publish(new CheckForUpdatesOptions());
                }
            }
        }

        /// <summary>
        /// The "End Trial" event is sent only for the move from trial to licensed. Every change is
        /// then stored for the next comparison.
        /// </summary>
        private void OnLicenseStatePremiumChanged(_LicenseStateEnum newLicenseState)
        {
            // Only send amplitude event if coming out of trial
            if (_licenseState == _LicenseStateEnum.LICENSESTATE_TRIAL
                && newLicenseState == _LicenseStateEnum.LICENSESTATE_LICENSED)
            {
                _amplitudeService.AddEvent("End Trial", new AmplitudeEventProperties { Source = "LicenseStatePremiumChanged" });
            }

            _licenseState = newLicenseState;

            //Accounts for expired premium on startup when tamper protection is enabled
            if (!_licenseService.HasPremiumFeatures)
            {
                TamperProtectionUtils.ResetTamperProtectionConfig(_policiesService);
            }
        }

        private void OnSOLSALIXServiceStopping()
        {
            // A service that is stopping ends the UI with the update-in-progress exit code.
            ExitApp(ExitCodes.UpdateInProgress);
        }

        private void OnShutdownUI()
        {
            // A shutdown request ends the UI with the recycle exit code.
            ExitApp(ExitCodes.PELVAZORecycle);
        }

        private void OnUIComponentsUpdated()
        {
            // Component updates are ignored unless AutoUpdateSdkCtlr is on.
            if (!_updateService.AutoUpdateSdkCtlr)
            {
                return;
            }

            //This means that the UI is off so we can proceed with the restart
            if (!_isWindowOpen)
            {
                // With the window closed the service may restart the UI now, so it is passed 0.
                _solsalixService.ProceedWithUIUpdate(0);
                return;
            }

            // With the window open, the restart is not forced; the update-check flow is asked to
            // show a pending restart instead.
            _eventAggregator.GetEvent<CheckForUpdatesEvent>()
                .Publish(new CheckForUpdatesOptions { ShowPendingRestart = true });
        }

        /// <summary>
        /// Logs every call, but only the first caller runs the teardown. If _osFacilities.Exit
        /// throws InvalidOperationException, the process is ended through Environment.Exit with the
        /// same code.
        /// </summary>
        private void ExitApp(ExitCodes exitCode)
        {
            try
            {
                _logger.Info($"{CommonStrings.ProgramName} shutting down. Reason: {exitCode}");
            }
            catch (COMException)
            {
                //this happen when we exit the app really shortly after starting - COM port not available anymore
                //-> app normally shutdown anyway
            }

            // CompareExchange stores 1 only when the value was 0 and returns the old value, so a
            // second call sees 1 and returns.
            if (1 == Interlocked.CompareExchange(ref _isAppExiting, 1, 0))
            {
                return;
            }

            try
            {
                _singleInstanceService.Dispose();
                Container.CleanupNotifications(); //This should be done before TrayService.Dispose, because this close windows if opened
                _trayService?.Dispose();
                _osFacilities.Exit((int)exitCode); //This means that the app is completely exit
            }
            catch (InvalidOperationException ex)
            {
                _logger.Error(ex, "This should not happen. Application should have exited gracefully!");
                Environment.Exit((int)exitCode); //<-- This will force exit
            }
        }

        private void OnThemeChanged(Theme theme)
        {
            Current.Resources.MergedDictionaries[0].Source =
                new Uri($"pack://application:,,,/Draberia.UI.Theme.{theme};component/Theme.xaml", UriKind.RelativeOrAbsolute);
            Current.Resources.MergedDictionaries[1].Source =
                new Uri($"/Resources/Images/{theme}/Images.xaml", UriKind.RelativeOrAbsolute);
            Current.Resources.MergedDictionaries[2].Source =
                new Uri($"/Resources/Images/{theme}/IrisImages.xaml", UriKind.RelativeOrAbsolute);

            // The title bar is updated only while the window is open, because MainWindow may be
            // null otherwise.
            if (_isWindowOpen)
            {
                _osFacilities.SetImmersiveDarkMode(theme, MainWindow);
            }
        }

        /// <summary>
        /// The advisor service is resolved lazily on the first request and reused after that. The
        /// fetched devices are published once the await finishes.
        /// </summary>
        private async void OnSecurityAdvisorRefreshMyDevicesRequested()
        {
            if (_securityAdvisorService == null)
            {
                _securityAdvisorService = Container.Resolve<ISecurityAdvisorService>();
            }

            var devices = await _securityAdvisorService.RequestSecurityAdvisorMyDevicesFromHolocron();
            _eventAggregator.GetEvent<SecurityAdvisorRefreshMyDevicesCompleted>().Publish(devices);
        }

        /// <summary>
        /// Handles a command line forwarded by another instance. The first token is taken as the
        /// program path and the second as either a "--" automation command or a plain argument.
        /// </summary>
        private void OnArgumentsReceived(string commandLine)
        {
            _logger?.Info($"Received arguments from second instance '{commandLine}'");

            // Split command line args except withing double-quotes
            var args = Regex.Matches(commandLine, @"[\""].+?[\""]|[^ ]+")
                .Cast<Match>()
                .Select(x => x.Value.Trim('"'))
                .ToList();

            if (args.Count >= 2 && args[1].StartsWith("--"))
            {
                // Handle automation command
                var command = args[1][2..];
                // The name is matched case-insensitively, so "--handlesilentactivationerror" finds
                // HandleSilentActivationError. The exact enum name is then parsed.
                var matchingCommand = Enum.GetNames(typeof(AutomationCommand))
                    .FirstOrDefault(element => element.Equals(command, StringComparison.InvariantCultureIgnoreCase));

                if (matchingCommand is not null)
                {
                    if (Enum.TryParse(matchingCommand, out AutomationCommand automationCommand))
                    {
                        // These two automation events need to be handled in a specific way
                        if (automationCommand == AutomationCommand.HandleSilentActivationError)
                        {
                            // Expects the return code as the third token. When it is missing or
                            // not a _ReturnCode, nothing is shown.
                            HandleSilentActivationError(args.ElementAtOrDefault(2));
                            return;
                        }

                        if (automationCommand == AutomationCommand.HandleNotificationAction)
                        {
                            // The target is the last token. With no extra token the last one is
                            // the "--" command itself, which cannot parse as a target, so nothing
                            // is published.
                            if(Enum.TryParse(args.LastOrDefault(), out NotificationAutomationTarget target))
                            {
                                _eventAggregator.GetEvent<NotificationAutomationEvent>().Publish((automationCommand, target));
                            }
                            return;
                        }

                        // Can only show the window on the UI thread
                        Application.Current.Dispatcher.Invoke(() => _eventAggregator.GetEvent<MainWindowOpenRequested>().Publish(OpenReason.ProtectionWindowOpenedWithAutomation));

                        _logger?.Info($"Firing automation command '{matchingCommand}'");

                        // Perform requested operation
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            _eventAggregator.GetEvent<AutomationEvent>().Publish(automationCommand);
                        });
                    }
                    else
                    {
                        _logger?.Error($"Failed to generate an automation event for '{matchingCommand}'");
                    }
                }
                else
                {
                    _logger?.Error($"Unknown command '{command}'");
                }
            }
            else
            {
                // Without a "--" command, any token containing "criticalprompt" in any case, the
                // program path included, shows the reboot prompt instead of the window. At least
                // two tokens are required.
                if (args.Count >= 2)
                {
                    if (args.FirstOrDefault(element => element.Contains("criticalprompt", StringComparison.InvariantCultureIgnoreCase)) is not null)
                    {
                        _computerRebootNotifier.ShowCriticalPrompt();
                        return;
                    }
                }
                _logger?.Info("Received signal from second instance. First instance will display MainWindow.");
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _eventAggregator.GetEvent<MainWindowOpenRequested>().Publish(OpenReason.ProtectionWindowOpenedWithAutomation);
                });
            }
        }

        /// <summary>
        /// An unparsable or missing code shows nothing. A valid code opens the
        /// silent-activation-error modal with the code passed under "silentActivationError".
        /// </summary>
        private void HandleSilentActivationError(string returnCode)
        {
            if (!Enum.TryParse(returnCode, out _ReturnCode code))
            {
                return;
            }

            var navParam = new NavigationParameters
            {
                {
                    "silentActivationError",
                    code
                }
            };

            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>()
                .Publish(SecondaryModalType.SilentActivationError, navParam);
        }

        /// <summary>
        /// Only logs the exception; it does not mark it as observed.
        /// </summary>
        private void TaskSchedulerUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            _logger.Error(e.Exception, $"{e.GetType()} was caught!");
        }

        /// <summary>
        /// This handler cannot keep the process alive. A service-not-responding exception gets the
        /// standalone dialog, an "RPC server is unavailable" message triggers one reconnect
        /// attempt, and anything else is logged. The cast assumes ExceptionObject is an Exception.
        /// </summary>
        private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is SolsalixServiceNotRespondingException exception)
            {
                ShowSolsalixServiceNotRespondingDialog(exception);
            }

            if (((Exception)e.ExceptionObject).Message.Contains("The RPC server is unavailable"))
            {
                // Attempt to reconnect to service
                try
                {
                    _solsalixService.Connect();
                }
                catch (SolsalixServiceNotRespondingException connectException)
                {
                    ShowSolsalixServiceNotRespondingDialog(connectException);
                }
            }
            else
            {
                _logger?.Error(e.ExceptionObject as Exception, $"{e.GetType()} was caught!");
            }
        }

        /// <summary>
        /// Checks run in this order: the service-not-responding dialog; RPC loss, which is handled
        /// and triggers a reconnect; errors whose method name contains "StartProtection", which are
        /// handled; then errors the database integrity service handles. Everything else stays
        /// unhandled.
        /// </summary>
        private void CurrentDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (e.Exception is SolsalixServiceNotRespondingException exception)
            {
                ShowSolsalixServiceNotRespondingDialog(exception, e.Dispatcher);
            }

            if (e.Exception.Message.Contains("The RPC server is unavailable"))
            {
                // Attempt to reconnect to service
                e.Handled = true;
                try
                {
                    _solsalixService.Connect();
                }
                catch (SolsalixServiceNotRespondingException connectException)
                {
                    ShowSolsalixServiceNotRespondingDialog(connectException, e.Dispatcher);
                }
                return;
            }
            else
            {
                _logger?.Error(e.Exception, $"{e.GetType()} was caught!");
            }

            // A service-not-responding exception that was not an RPC loss still reaches these
            // checks after its dialog is shown.
            if (e.Exception.TargetSite != null && e.Exception.TargetSite.Name.Contains("StartProtection"))
            {
                e.Handled = true;
                return;
            }

            if (_dbIntegrityService?.HandleDbException(e.Exception) == true)
            {
                e.Handled = true;
                return;
            }

            // Leaving Handled false lets WPF treat the exception as fatal.
            e.Handled = false;
        }

        private void IrisTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped while IrisService runs on a worker thread and restarted only
            // after Execute returns or fails, so runs never overlap. The first run comes 5 seconds after
            // start, and each later one a minute after the previous run ends.
            _irisTimer.Stop();
            // The run is started as a thread-pool task, so Execute does not block the UI thread.
            var asyncTask = new Task(() =>
            {
                try
                {
                    Container.Resolve<IIrisService>().Execute();
                }
                catch (Exception exception)
                {
                    _logger.Error(exception, "Iris service run failed.");
                }
                _irisTimer.Interval = TimeSpan.FromMinutes(1);
                _irisTimer.Start();
            });

            asyncTask.Start();
        }

        // Clear all controls currently loaded into the regions
        private void ClearAllViews()
        {
            // Regions are cleared in reverse order. The list is copied so that removing regions
            // later does not disturb the loop.
            var allRegions = _regionManager.Regions.Reverse().ToList();
            foreach (var region in allRegions)
            {
                // A copy, because Deactivate below removes the view from ActiveViews.
                foreach (UserControl view in _regionManager.Regions[region.Name].ActiveViews.ToList())
                {
                    // A view named "InAppCartViewControl" keeps its DataContext and Content and
                    // gets no OnNavigatedFrom, but it is still deactivated and removed.
                    var isInAppCartShowing = view.Name.Equals("InAppCartViewControl");
                    // Check for existence of dependency injected ViewModel for current view
                    if ((!isInAppCartShowing) &&
                        view.DataContext is INavigationAware viewModel)
                    {
                        // Dirty cleanup if viewModel exists and implements INavigationAware
                        // Cleanup subscriptions etc.
                        viewModel.OnNavigatedFrom(null);
                    }

                    if (!isInAppCartShowing)
                    {
                        // Remove reference to delegated window
                        view.DataContext = null;
                        view.Content = null;
                    }
                    _regionManager.Regions[region.Name].Deactivate(view);
                }

                // Inactive views are detached as well, because Deactivate only affects active
                // ones.
                foreach (UserControl view in _regionManager.Regions[region.Name].Views)
                {
                    view.DataContext = null;
                    view.Content = null;
                }

                _regionManager.Regions[region.Name].RemoveAll();
            }

            // Regions are removed from the manager only after every region has been emptied.
            foreach (var region in allRegions)
            {
                _regionManager.Regions.Remove(region.Name);
            }

            // Detaches the manager from the window and drops every reference, so the next open
            // request goes through CreateShell again.
            RegionManager.SetRegionManager(MainWindow, null);
            RegionManager.UpdateRegions();
            _regionManager = null;

            MainWindow.DataContext = null;
            MainWindow.Content = null;
            MainWindow = null;

            // Service unsubscriptions run after the views are gone, and a collection is forced to
            // reclaim the released window.
            _unsubscriptionService.ExecuteAllServiceUnsubscriptions();
            GC.Collect();
        }

        /// <summary>
        /// Cached time-zone data is cleared first, so subscribers to SystemTimeChangedEvent convert
        /// times with the new settings.
        /// </summary>
        private void OnTimeChanged(object sender, EventArgs e)
        {
            TimeZoneInfo.ClearCachedData();

            _eventAggregator.GetEvent<SystemTimeChangedEvent>().Publish();
        }

        /// <summary>
        /// Without a dispatcher or a main window, as at startup or from the AppDomain handler, a
        /// standalone modal dialog is shown. Otherwise the open window is told through
        /// ServiceNotRespondingEvent on its dispatcher.
        /// </summary>
        private void ShowSolsalixServiceNotRespondingDialog(SolsalixServiceNotRespondingException exception, Dispatcher dispatcher = null)
        {
            _logger?.Error(exception, "Critical service connection error! Showing service error dialog.");

            // Application startup error can occur before MainWindow is created so we want to show a standalone dialog in this case.
            if (dispatcher == null || Application.Current.MainWindow == null)
            {
                Container.Resolve<IDialogService>()
                    .ShowDialog(
                        "ServiceNotRespondingDialog",
                        new DialogParameters { { "isStandalone", true } },
                        _ => { }
                    );
            }
            else
            {
                dispatcher.Invoke(() =>
                {
                    _eventAggregator.GetEvent<ServiceNotRespondingEvent>().Publish();
                });
            }
        }

        /// <summary>
        /// Both local handlers capture the same tuple, so each one updates its half and republishes
        /// the pair. State Idle plus a Scanning progress event, for example, publishes (Idle,
        /// Scanning).
        /// </summary>
        private void SubscribeToScanEvents()
        {
            var scanService = Container.Resolve<IScanService>();

            // Publish both phase and state as tuple to event.
            // Either one of them needs to be spoofed to the latest value in case we publish
            // and haven't gotten the latest value from Scanner/Controller (because real updates usually comes later)
            (ScanState State, _ScanPhase Phase) payload = (scanService.GetScanState(), scanService.GetScanPhase());

            // Publishes the tuple with the new state and the last known phase.
            void HandleScanStateChanged(ScanState state)
            {
                payload.State = state;
                _eventAggregator.GetEvent<ScanStateOrPhaseChangedEvent>().Publish(payload);
            }

            // Publishes the tuple with the new phase and the last known state.
            void HandleScanProgress(Services.Dto.ScanProgressEvent progress)
            {
                payload.Phase = progress.ScanPhase;
                _eventAggregator.GetEvent<ScanStateOrPhaseChangedEvent>().Publish(payload);
            }

            scanService.ScanStateChanged += HandleScanStateChanged;
            scanService.ScanProgressEvent += HandleScanProgress;
        }

        /// <summary>
        /// The level is read from _solsalixService.LogLevel: verbose gives Debug, and any other
        /// value gives Information. The Sentry setup is then recomputed.
        /// </summary>
        private void SetLogLevel(_SCLogLevel level)
        {
            _loggingLevelSwitch.MinimumLevel = _solsalixService.LogLevel == _SCLogLevel.LOGLEVEL_VERBOSE
                ? Serilog.Events.LogEventLevel.Debug
                : Serilog.Events.LogEventLevel.Information;

            UpdateSentryConfiguration();
        }

        /// <summary>
        /// Executes each automation command through a freshly resolved IAutomationCommandManager.
        /// </summary>
        private void OnAutomationCommand(AutomationCommand command)
        {
            Container.Resolve<IAutomationCommandManager>().ExecuteAutomationCommand(command);
        }
        
        private void OnNotificationAutomationCommand((AutomationCommand, NotificationAutomationTarget) payload)
        {
            // HandleNotificationAction asks for the target's sample notification, which the manager makes for TriggerNotification only.
            Container.Resolve<IAutomationCommandManager>().ExecuteAutomationCommand(AutomationCommand.TriggerNotification, payload.Item2);
        }

        /// <summary>
        /// When DOTNET_EnableDiagnostics is unset, empty or "1", the process starts a copy of
        /// itself with the same arguments and the variable set to "0", then shuts down and returns
        /// true. The copy sees "0" and returns false, so startup goes on there.
        /// </summary>
        private bool DisableRuntimeDiagnostics(IEnumerable<string> args)
        {
            var enableDiagnostics = Environment.GetEnvironmentVariable("DOTNET_EnableDiagnostics");

            if (string.IsNullOrEmpty(enableDiagnostics) || enableDiagnostics == "1")
            {
                var startInfo = new ProcessStartInfo
                {
                    UseShellExecute = false,
                    FileName = Process.GetCurrentProcess().MainModule.FileName,
                    WindowStyle = ProcessWindowStyle.Normal,
                };
                foreach (var arg in args)
                {
                    startInfo.ArgumentList.Add(arg);
                }
                // The variable is set only in the child's environment; this process's own
                // environment is left unchanged.
                startInfo.Environment.Add("DOTNET_EnableDiagnostics", "0");
                Process.Start(startInfo);
                Application.Current.Shutdown();

                return true;
            }

            return false;
        }        
    }
}
