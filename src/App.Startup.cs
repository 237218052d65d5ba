using PelvaZo.Core.Enums;
using PelvaZo.Core.Events;
using PelvaZo.Events;
using PelvaZo.Extensions;
using Prism.Events;
using Prism.Ioc;

namespace PelvaZo
{
    public partial class App
    {
        /// <summary>
        /// Registers everything, then resolves the start-up services and joins the handlers to
        /// their events before Prism builds the shell (CreateShell reads the engine connection).
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterServices(_loggingLevelSwitch);
            containerRegistry.RegisterViews();

            ResolveStartupServices();
            // Stores the Browser Guard counts the engine reports from now on.
            _ = Container.Resolve<Services.Interfaces.IBrowserGuardService>();
            SubscribeHandlers();
        }

        /// <summary>
        /// The start-up licence check runs once, then the window opens unless started with nowindow.
        /// </summary>
        protected override void OnInitialized()
        {
            HandleStartupLicenseCheck();
            if (!_noWindow)
            {
                _eventAggregator.GetEvent<MainWindowOpenRequested>().Publish(OpenReason.UserAction);
            }
            // nowindow holds for the start only: a later open request (tray, second start) builds the shell.
            _noWindow = false;
        }

        private void SubscribeHandlers()
        {
            _singleInstanceService.ArgumentsReceived += OnArgumentsReceived;
            _licenseService.LicenseStatePremiumChanged += OnLicenseStatePremiumChanged;
            _solsalixService.UIComponentsUpdated += () => Dispatcher.Invoke(OnUIComponentsUpdated);
            _solsalixService.ServiceStopping += () => Dispatcher.Invoke(OnSOLSALIXServiceStopping);
            _solsalixService.ShutdownUI += () => Dispatcher.Invoke(OnShutdownUI);

            _eventAggregator.GetEvent<ExitUIRequested>().Subscribe(OnExitUIRequested, ThreadOption.UIThread);
            _eventAggregator.GetEvent<MainWindowCloseRequested>().Subscribe(OnMainWindowCloseRequested, ThreadOption.UIThread);
            _eventAggregator.GetEvent<MainWindowClosed>().Subscribe(OnMainWindowClosed, ThreadOption.UIThread);
            _eventAggregator.GetEvent<MainWindowOpened>().Subscribe(OnMainWindowOpened, ThreadOption.UIThread);
            _eventAggregator.GetEvent<MainWindowOpenRequested>().Subscribe(OnMainWindowOpenRequested, ThreadOption.UIThread);
            _eventAggregator.GetEvent<ThemeChanged>().Subscribe(OnThemeChanged, ThreadOption.UIThread);
            _eventAggregator.GetEvent<SecurityAdvisorRefreshMyDevicesRequested>().Subscribe(OnSecurityAdvisorRefreshMyDevicesRequested, ThreadOption.UIThread);
            _eventAggregator.GetEvent<AutomationEvent>().Subscribe(OnAutomationCommand, ThreadOption.UIThread);
            _eventAggregator.GetEvent<NotificationAutomationEvent>().Subscribe(OnNotificationAutomationCommand, ThreadOption.UIThread);
        }
    }
}
