/*
 * Runs the main window shell. It reacts to aggregator events and service callbacks by filling
 * named Prism regions with views and by setting the bound flags that show the welcome screen,
 * three stacked modal layers, the notifications centre and dialogs. Handlers are subscribed in the
 * constructor and removed when MainWindowClosed fires. When MainWindowOpened fires, it loads the
 * header and navigation bar, then starts either a forced key-activation flow or the normal
 * onboarding flow, depending on the Affiliate customization. A modal opens by navigating its
 * region and raising its flag, and closes by clearing the flag, deactivating the region's first
 * active view and notifying that view's view model.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using PelvaZo.Core.Events;
using PelvaZo.Core.Interfaces;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Events.Dialogs;
using PelvaZo.Extensions;
using PelvaZo.Interfaces;
using PelvaZo.Navigation;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using PelvaZo.UICommon;
using PelvaZo.Core.Enums;
using Draberia.Protection.Interop;
using PelvaZo.Core.Models;
using PelvaZo.Core.Policies;
using PelvaZo.Services.Dto;
using PelvaZo.Views;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// View model bound to the main window; every display flag goes through SetProperty, so the
    /// view's visibility bindings follow each change.
    /// </summary>
    public class MainWindowViewModel : BindableBase
    {
        private readonly ILicenseService     _licenseService;
        private readonly IScanService        _scanService;
        private readonly IEventAggregator    _eventAggregator;
        private readonly IRegionManager      _regionManager;
        private readonly IRTPService         _rtpService;
        private readonly IMBSettings         _mbSettings;
        private readonly IScannerNavigator   _scannerNavigator;
        private readonly IWindowLayoutService _windowLayoutService;
        private readonly IAmplitudeService   _amplitudeService;
        private readonly ITrialService       _trialService;
        private readonly ISubscriptionService _subscriptionService;
        private readonly IPoliciesService    _policiesService;
        private readonly IDialogService      _dialogService;
        private readonly ICustomizationService _customizationService;
        private DelegateCommand _closeWindowCommand;
        private DelegateCommand<string> _getStartedCommand;
        /// <summary>
        /// Backing fields for the display flags; code writes them only through their properties so
        /// bindings are notified, while ShowThreatsPage reads _isPrimaryModalDisplayed directly.
        /// </summary>
        private bool _isWelcomeScreenDisplayed;
        private bool _isPrimaryModalDisplayed;
        private bool _isSecondaryModalDisplayed;
        private bool _isTertiaryModalDisplayed;
        private bool _isDialogDisplayed;
        private bool _isNotificationsCenterDisplayed;
        /// <summary>
        /// Holds whatever context was current while the constructor ran; the Send calls in
        /// OnGameModeStarted and OnLicenseStatePremiumChanged rely on it being the UI context.
        /// </summary>
        private readonly SynchronizationContext _uiContext = SynchronizationContext.Current;

        public MainWindowViewModel(
            IEventAggregator eventAggregator,
            ILicenseService licenseService,
            IScanService scanService,
            IRegionManager regionManager,
            IRTPService rtpService,
            IMBSettings mbSettings,
            IScannerNavigator scannerNavigator,
            IWindowLayoutService windowLayoutService,
            IOSFacilities osFacilities,
            ILoggerFactory loggerFactory,
            IAmplitudeService amplitudeService,
            ITrialService trialService,
            ISubscriptionService subscriptionService,
            IPoliciesService policiesService,
            IDialogService dialogService,
            ICustomizationService customizationService
            )
        {
            _eventAggregator = eventAggregator;
            _licenseService  = licenseService;
            _scanService  = scanService;
            _regionManager = regionManager;
            _rtpService = rtpService;
            _mbSettings = mbSettings;
            _scannerNavigator = scannerNavigator;
            _windowLayoutService = windowLayoutService;
            _amplitudeService = amplitudeService;
            _trialService = trialService;
            _subscriptionService = subscriptionService;
            _policiesService = policiesService;
            _dialogService = dialogService;
            OsFacilities = osFacilities;
            LoggerFactory = loggerFactory;
            _customizationService = customizationService;

            // Most subscriptions ask for UIThread delivery because their handlers touch regions
            // and bound properties; the dialog and service-not-responding handlers use Prism's
            // default publisher-thread delivery.
            _eventAggregator.GetEvent<MainWindowOpened>().Subscribe(OnMainWindowOpened, ThreadOption.UIThread);
            _eventAggregator.GetEvent<MainWindowClosed>().Subscribe(OnMainWindowClosed, ThreadOption.UIThread);
            _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Subscribe(OnDisplayPrimaryModalEvent, ThreadOption.UIThread);
            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Subscribe(OnDisplaySecondaryModalEvent, ThreadOption.UIThread);
            _eventAggregator.GetEvent<DisplayTertiaryModalEvent>().Subscribe(OnDisplayTertiaryModalEvent, ThreadOption.UIThread);
            _eventAggregator.GetEvent<ClosePrimaryModalEvent>().Subscribe(OnClosePrimaryModalEvent, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Subscribe(OnCloseSecondaryModalEvent, ThreadOption.UIThread);
            _eventAggregator.GetEvent<CloseTertiaryModalEvent>().Subscribe(OnCloseTertiaryModalEvent, ThreadOption.UIThread);
            _eventAggregator.GetEvent<DialogOpenedEvent>().Subscribe(OnDialogOpened);
            _eventAggregator.GetEvent<DialogClosedEvent>().Subscribe(OnDialogClosed);
            _eventAggregator.GetEvent<CheckForUpdatesEvent>().Subscribe(OnCheckForUpdatesEvent, ThreadOption.UIThread);
            _eventAggregator.GetEvent<ServiceNotRespondingEvent>().Subscribe(OnServiceNotRespondingEvent);
            _eventAggregator.GetEvent<ScanStateOrPhaseChangedEvent>().Subscribe(OnScanStateOrPhaseChangedEvent, ThreadOption.UIThread);
            _eventAggregator.GetEvent<MainContentRegionNavigationRequested>().Subscribe(OnMainContentRegionNavigationRequested, ThreadOption.UIThread) ;

            // These are plain .NET events on the services rather than aggregator events, so
            // OnMainWindowClosed removes them explicitly to drop the services' references to this
            // object.
            _rtpService.GameModeStarted += OnGameModeStarted;
            _licenseService.LicenseStatePremiumChanged += OnLicenseStatePremiumChanged;
        }

        /// <summary>
        /// The command is created on the first binding read and reused afterwards; the same holds
        /// for GetStartedCommand.
        /// </summary>
        public DelegateCommand CloseWindowCommand => _closeWindowCommand ??= new DelegateCommand(OnCloseWindowCommand);
        
        public DelegateCommand<string> GetStartedCommand => _getStartedCommand ??= new DelegateCommand<string>(OnGetStartedCommand);

        public IEventAggregator EventAggregator => _eventAggregator;

        public IScanService ScanService => _scanService;

        public IScannerNavigator ScannerNavigator => _scannerNavigator;
        
        public bool IsWelcomeScreenDisplayed
        {
            get => _isWelcomeScreenDisplayed;
            set => SetProperty(ref _isWelcomeScreenDisplayed, value);
        }

        public bool IsPrimaryModalDisplayed
        {
            get => _isPrimaryModalDisplayed;
            set => SetProperty(ref _isPrimaryModalDisplayed, value);
        }

        public bool IsSecondaryModalDisplayed
        {
            get => _isSecondaryModalDisplayed;
            set => SetProperty(ref _isSecondaryModalDisplayed, value);
        }

        public bool IsTertiaryModalDisplayed
        {
            get => _isTertiaryModalDisplayed;
            set => SetProperty(ref _isTertiaryModalDisplayed, value);
        }

        public bool IsNotificationsCenterDisplayed
        {
            get => _isNotificationsCenterDisplayed;
            set => SetProperty(ref _isNotificationsCenterDisplayed, value);
        }

        public bool IsDialogDisplayed
        {
            get => _isDialogDisplayed;
            set => SetProperty(ref _isDialogDisplayed, value);
        }
        
        public IWindowLayoutService WindowLayoutService => _windowLayoutService;
        
        public IOSFacilities OsFacilities { get; }

        public ILoggerFactory LoggerFactory { get; }

        public string Title => "Draberia";

        private void OnCloseWindowCommand()
        {
            // Only a request is published here, with UserInitiated as the reason; the subscriber
            // to MainWindowCloseRequested performs the actual close.
            _eventAggregator.GetEvent<MainWindowCloseRequested>().Publish(CloseReason.UserInitiated);
        }

        private void OnDisplayPrimaryModalEvent(IPrimaryModalEventPayload payload)
        {
            IsPrimaryModalDisplayed = true;
            // True only when the modal being opened is Notifications, so opening any other primary
            // modal clears the notifications centre flag.
            IsNotificationsCenterDisplayed = (payload.ModalType == PelvaZo.Enums.Enums.PrimaryModalType.Notifications);

            /*
             * Special case: VPN connection rules requested to be opened on a specific tab. This is done because it is not
             *  possible to pass parameters to Window objects in the current version of Prism.
             */
            switch (payload.ModalType)
            {
                case PelvaZo.Enums.Enums.PrimaryModalType.VPNConnectionRules_Require:
                    _regionManager.RequestNavigate(
                        "MainWindowPrimaryModalRegion",
                        "VPNConnectionRulesView",
                        new NavigationParameters
                        {
                            { "SelectedTabIndex", 0 } // '0' corresponds to the 'Require connection' tab
                        });
                    break;
                case PelvaZo.Enums.Enums.PrimaryModalType.VPNConnectionRules_Bypass:
                    _regionManager.RequestNavigate(
                        "MainWindowPrimaryModalRegion",
                        "VPNConnectionRulesView",
                        new NavigationParameters
                        {
                            { "SelectedTabIndex", 1 } // '1' corresponds to the 'Bypass connection' tab
                        });
                    break;
                default:
                    // Other types map to a view by naming convention, the enum member name plus
                    // "View" (for example Scanner becomes ScannerView), and the caller's
                    // parameters are passed through unchanged.
                    _regionManager.RequestNavigate("MainWindowPrimaryModalRegion", $"{payload.ModalType}View", payload.NavigationParameters);
                    break;
            }
        }

        private void OnDisplaySecondaryModalEvent(ISecondaryModalEventPayload payload)
        {
            // The duplicate check is a substring test on each active view's ToString, so any
            // active view whose text contains viewName counts as already shown; a request for a
            // different view navigates the same region again.
            var viewName = $"{payload.ModalType}View";
            
            // If this request was called to show an already active secondary modal, ignore it.
            if (IsSecondaryModalDisplayed && _regionManager.Regions["MainWindowSecondaryModalRegion"].ActiveViews.Any(x => x.ToString().Contains(viewName)))
            {
                return;
            }
            
            // Unlike the primary path, this one leaves IsNotificationsCenterDisplayed untouched.
            IsSecondaryModalDisplayed = true;
            _regionManager.RequestNavigate("MainWindowSecondaryModalRegion", viewName, payload.NavigationParameters);
        }

        private void OnDisplayTertiaryModalEvent(ITertiaryModalEventPayload payload)
        {
            // Same naming convention and duplicate test as the secondary layer, applied to the
            // tertiary region.
            var viewName = $"{payload.ModalType}View";

            // If this request was called to show an already active tertiary modal, ignore it.
            if (IsTertiaryModalDisplayed && _regionManager.Regions["MainWindowTertiaryModalRegion"].ActiveViews.Any(x => x.ToString().Contains(viewName)))
            {
                return;
            }

            IsTertiaryModalDisplayed = true;
            _regionManager.RequestNavigate("MainWindowTertiaryModalRegion", viewName, payload.NavigationParameters);
        }

        private void OnClosePrimaryModalEvent()
        {
            // A close while the layer is hidden returns at once. This is what lets CloseModals
            // publish blindly without deactivating views or sending telemetry for layers that were
            // not open.
            if (!IsPrimaryModalDisplayed)
            {
                return;
            }
            
            IsPrimaryModalDisplayed = false;
            // The notifications centre is a primary modal, so it closes with it.
            IsNotificationsCenterDisplayed = false;
            
            // Only the first active view is deactivated; Prism keeps deactivated views in the
            // region, and CallNavigatedFrom then lets the view model run its leaving logic.
            var activeView = _regionManager.Regions["MainWindowPrimaryModalRegion"].ActiveViews.FirstOrDefault();
            if (activeView != null)
            {
                _regionManager.Regions["MainWindowPrimaryModalRegion"].Deactivate(activeView);
                CallNavigatedFrom(activeView);
            }

            // Runs after the flag is cleared, so closing the last open layer over a dashboard
            // reports the dashboard as shown again.
            CheckForDashboardAndSendTelemetry();
        }

        private void OnCloseSecondaryModalEvent()
        {
            if (!IsSecondaryModalDisplayed)
            {
                return;
            }
            
            IsSecondaryModalDisplayed = false;
            
            // Mirrors the primary close, except that the notifications flag is not touched.
            var activeView = _regionManager.Regions["MainWindowSecondaryModalRegion"].ActiveViews.FirstOrDefault();
            if (activeView != null)
            {
                _regionManager.Regions["MainWindowSecondaryModalRegion"].Deactivate(activeView);
                CallNavigatedFrom(activeView);
            }

            CheckForDashboardAndSendTelemetry();
        }

        private void OnCloseTertiaryModalEvent()
        {
            if (!IsTertiaryModalDisplayed)
            {
                return;
            }

            IsTertiaryModalDisplayed = false;

            // Mirrors the primary close for the tertiary region.
            var activeView = _regionManager.Regions["MainWindowTertiaryModalRegion"].ActiveViews.FirstOrDefault();
            if (activeView != null)
            {
                _regionManager.Regions["MainWindowTertiaryModalRegion"].Deactivate(activeView);
                CallNavigatedFrom(activeView);
            }

            CheckForDashboardAndSendTelemetry();
        }

        private void OnDialogClosed()
        {
            // A single flag rather than a count, so any close event clears it even if another
            // dialog opened in between.
            IsDialogDisplayed = false;
        }

        private void OnDialogOpened()
        {
            IsDialogDisplayed = true;
        }

        private void OnMainWindowOpened()
        {
            // Header and navigation bar are filled first, so they exist whichever start-up flow
            // follows.
            _regionManager.RequestNavigate("MainHeaderRegion", "MainHeaderView");
            _regionManager.RequestNavigate("NavigationBarRegion", "MainNavigationBarView");

            // The ForcedKeyActivation customization of the Affiliate module chooses the flow; the
            // same test also gates license changes and update checks further down.
            if (_customizationService.GetCustomizations(CustomizableModule.Affiliate).Contains(CustomizationType.ForcedKeyActivation))
            {
                StartForcedKeyActivationFlow();
            }
            else
            {
                StartNormalFlow();
            }
        }

        /// <summary>
        /// Shows the welcome screen on the first run and records onboarding as seen at once.
        /// Without premium features it then requires an activation key; with them it opens the
        /// dashboard, may open the threat list, and checks subscription expiry but not trial
        /// expiry.
        /// </summary>
        private void StartForcedKeyActivationFlow()
        {
            var applicationSettings = _mbSettings.GetModel<ApplicationSettings>();

            // Zero or a negative count means onboarding was not seen; the count is set to 1, not
            // incremented.
            if (applicationSettings.CountOnboardingSeen <= 0)
            {
                IsWelcomeScreenDisplayed = true;
                _mbSettings.AddOrUpdate<ApplicationSettings>(m =>
                {
                    m.CountOnboardingSeen = 1;
                });
            }

            if (!_licenseService.HasPremiumFeatures)
            {
                // On a first run the welcome screen flag and this modal are both raised; the
                // isAffiliate parameter marks the request as coming from the forced flow.
                _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(PelvaZo.Enums.Enums.SecondaryModalType.ActivationKeyView, new NavigationParameters
                {
                    { "isAffiliate", true }
                });
            }
            else
            {
                NavigateToDashboard();

                if (_scannerNavigator.ShowThreatsPage)
                {
                    ShowThreatsPage();
                }

                CheckShowSubscriptionExpirationModal();
            }
        }

        /// <summary>
        /// Onboarding appears only when it was not seen and the user has neither premium nor VPN
        /// features. In that case the welcome screen and premium offer are shown, and
        /// CountOnboardingSeen is not updated here. Any user with either feature set goes to the
        /// dashboard, and onboarding is marked as seen.
        /// </summary>
        private void StartNormalFlow()
        {
            var isOnboardingSeen = _mbSettings.GetModel<ApplicationSettings>().CountOnboardingSeen > 0;

            if (!isOnboardingSeen && !_licenseService.HasPremiumFeatures && !_licenseService.HasVPNFeatures)
            {
                IsWelcomeScreenDisplayed = true;
                _amplitudeService.AddEvent("Show OnboardingFlow");

                _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(PelvaZo.Enums.Enums.SecondaryModalType.DraberiaPremium);
            }
            else
            {
                NavigateToDashboard();

                if (!isOnboardingSeen)
                {
                    _mbSettings.AddOrUpdate<ApplicationSettings>(m =>
                    {
                        m.CountOnboardingSeen = 1;
                    });
                }

                if (_scannerNavigator.ShowThreatsPage)
                {
                    ShowThreatsPage();
                }

                // Both checks can publish a secondary modal; the second request is ignored only if
                // it names the view already showing, otherwise it navigates the same region again.
                CheckShowTrialExpirationModal();
                CheckShowSubscriptionExpirationModal();
            }
        }
        
        /// <summary>
        /// Dashboard re-picks its variant. Settings changes the content only for a
        /// SettingsMainContentRegionNavigationParams payload and only when TamperProtectionLock
        /// returns false. Other pages leave the content region as it is.
        /// </summary>
        private void OnMainContentRegionNavigationRequested(IMainContentRegionNavigationParams page)
        {
            switch (page.NavigationPage)
            {
                case MainNavigationPage.Dashboard:
                {
                    NavigateToDashboard();
                    break;
                }
                case MainNavigationPage.Settings:
                {
                    if (page is SettingsMainContentRegionNavigationParams settingsNavParams &&
                        !TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)PolicyEnums.Tamper.TamperProtectionAreaMask.Settings))
                    { 
                        _regionManager.RequestNavigate("MainWindowContentRegion", "SettingsView", new NavigationParameters { { "page", settingsNavParams.SettingsPage } });
                    }
                    
                    break;
                }
            }
            
            // The navigation bar gets the requested page even when the content region was not
            // navigated, for example when the tamper lock blocked Settings.
            _regionManager.RequestNavigate("NavigationBarRegion", "MainNavigationBarView", new NavigationParameters { { "page", page.NavigationPage } });
            
            // Only the primary and secondary layers are closed; an open tertiary modal stays
            // visible.
            CloseModals();
        }

        private void CloseModals()
        {
            _eventAggregator.GetEvent<ClosePrimaryModalEvent>().Publish();
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }

        /// <summary>
        /// Removes every subscription the constructor made, including this handler itself, so the
        /// view model stops reacting once its window has closed.
        /// </summary>
        private void OnMainWindowClosed()
        {
            // Delegates
            _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Unsubscribe(OnDisplayPrimaryModalEvent);
            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Unsubscribe(OnDisplaySecondaryModalEvent);
            _eventAggregator.GetEvent<DisplayTertiaryModalEvent>().Unsubscribe(OnDisplayTertiaryModalEvent);
            _eventAggregator.GetEvent<ClosePrimaryModalEvent>().Unsubscribe(OnClosePrimaryModalEvent);
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Unsubscribe(OnCloseSecondaryModalEvent);
            _eventAggregator.GetEvent<CloseTertiaryModalEvent>().Unsubscribe(OnCloseTertiaryModalEvent);
            _eventAggregator.GetEvent<MainWindowOpened>().Unsubscribe(OnMainWindowOpened);
            _eventAggregator.GetEvent<MainWindowClosed>().Unsubscribe(OnMainWindowClosed);
            _eventAggregator.GetEvent<DialogOpenedEvent>().Unsubscribe(OnDialogOpened);
            _eventAggregator.GetEvent<DialogClosedEvent>().Unsubscribe(OnDialogClosed);
            _eventAggregator.GetEvent<CheckForUpdatesEvent>().Unsubscribe(OnCheckForUpdatesEvent);
            _eventAggregator.GetEvent<ServiceNotRespondingEvent>().Unsubscribe(OnServiceNotRespondingEvent);
            _eventAggregator.GetEvent<ScanStateOrPhaseChangedEvent>().Unsubscribe(OnScanStateOrPhaseChangedEvent);
            _eventAggregator.GetEvent<MainContentRegionNavigationRequested>().Unsubscribe(OnMainContentRegionNavigationRequested);
            _rtpService.GameModeStarted -= OnGameModeStarted;
            _licenseService.LicenseStatePremiumChanged -= OnLicenseStatePremiumChanged;
        }

        /// <summary>
        /// Calls OnNavigatedFrom() for the associated view model of the view
        /// </summary>
        /// <param name="activeView">View to call OnNavigatedFrom() for</param>
        private void CallNavigatedFrom(object activeView)
        {
            // Only a UserControl whose DataContext implements INavigationAware is notified. Null
            // is passed as the context because this deactivation does not go through a Prism
            // navigation request.
            if (activeView is UserControl { DataContext: INavigationAware viewModel })
            {
                viewModel.OnNavigatedFrom(null);
            }
        }

        private void CheckForDashboardAndSendTelemetry()
        {
            // Matches any active content view whose text contains "Dashboard", which covers all
            // four dashboard variants.
            var isViewingDashboard = _regionManager.Regions["MainWindowContentRegion"].ActiveViews.Any(x => x.ToString().Contains("Dashboard"));
            // The telemetry event is sent only when no modal layer is open; the notifications
            // centre and dialog flags are not checked.
            if (isViewingDashboard && !IsPrimaryModalDisplayed && !IsSecondaryModalDisplayed && !IsTertiaryModalDisplayed)
            {
                _amplitudeService.AddEvent("Show Dashboard");
            }
        }

        private void DisplayWelcomeToMb5DialogIfNecessary()
        {
            // This method does not clear the setting, so it publishes on every NavigateToDashboard
            // call while ShowWelcomeToMb5Dialog stays true; the tertiary handler then ignores
            // repeats while that view is active.
            var applicationSettings = _mbSettings.GetModel<ApplicationSettings>();
            if (applicationSettings.ShowWelcomeToMb5Dialog)
            {
                _eventAggregator.GetEvent<DisplayTertiaryModalEvent>().Publish(PelvaZo.Enums.Enums.TertiaryModalType.WelcomeToMb5);
            }
        }

        #region System Events

        private void OnGameModeStarted()
        {
            // Invoke system event in UI thread
            _uiContext.Send(_ =>
            {
                _eventAggregator.GetEvent<MainWindowCloseRequested>().Publish(CloseReason.GameModeStarted);
            }, null);
        }

        private void OnLicenseStatePremiumChanged(_LicenseStateEnum licenseState)
        {
            // In the forced-activation case without premium, the primary modal is closed and the
            // key modal is shown, and the return skips the dashboard refresh below.
            if (_customizationService.GetCustomizations(CustomizableModule.Affiliate).Contains(CustomizationType.ForcedKeyActivation)
                && !_licenseService.HasPremiumFeatures)
            {
                _eventAggregator.GetEvent<ClosePrimaryModalEvent>().Publish();
                _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(
                    PelvaZo.Enums.Enums.SecondaryModalType.ActivationKeyView,
                    new NavigationParameters
                    {
                        { "isAffiliate", true }
                    });
                return;
            }
            else
            {
                // A trial state rechecks trial expiry, a free-ride state shows the subscription
                // expiry modal, and any other state publishes nothing. These publishes need no
                // marshalling because their handlers asked for UIThread delivery.
                switch (licenseState)
                {
                    case _LicenseStateEnum.LICENSE_STATE_PREMIUM_TRIAL:
                        CheckShowTrialExpirationModal();
                        break;
                    case _LicenseStateEnum.LICENSE_STATE_PREMIUM_FREE_RIDE:
                        _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(PelvaZo.Enums.Enums.SecondaryModalType.SubscriptionExpiration);
                        break;
                }
            }

            // Invoke system event in UI thread
            _uiContext.Send(_ =>
            {
                // Rebuilds the dashboard so its variant is chosen again from current
                // customizations and settings.
                RefreshDashboardView();
            }, null);
        }

        private void OnCheckForUpdatesEvent(CheckForUpdatesOptions options)
        {
            // Ignore check for updates event at certain conditions, e.g.:
            // 1. User in first onboarding flow
            // 2. CheckForUpdatesView is already being displayed
            // 3. User is not premium and this product is affiliate
            bool isUserInOnboarding = _mbSettings.GetModel<ApplicationSettings>().CountOnboardingSeen <= 0;
            // The same substring test as the modal handlers, evaluated only while the secondary
            // layer is visible.
            bool isCheckForUpdatesViewDisplayed = IsSecondaryModalDisplayed
                && _regionManager.Regions["MainWindowSecondaryModalRegion"].ActiveViews.Any(x => x.ToString().Contains("CheckForUpdatesView"));
            bool isNonPremiumAndIsAffiliate = _customizationService.GetCustomizations(CustomizableModule.Affiliate).Contains(CustomizationType.ForcedKeyActivation)
                && !_licenseService.HasPremiumFeatures;

            // This path navigates the secondary region directly rather than publishing
            // DisplaySecondaryModalEvent. The caller's options object reaches the view as the
            // "options" navigation parameter.
            if (!isUserInOnboarding && !isCheckForUpdatesViewDisplayed && !isNonPremiumAndIsAffiliate)
            {
                IsSecondaryModalDisplayed = true;
                var navigationParams = new NavigationParameters();
                navigationParams.Add("options", options);
                _regionManager.RequestNavigate("MainWindowSecondaryModalRegion", "CheckForUpdatesView", navigationParams);
            }
        }

        private void OnServiceNotRespondingEvent()
        {
            // Navigates directly with no duplicate check, so each event issues a new navigation
            // request to the secondary region.
            IsSecondaryModalDisplayed = true;
            _regionManager.RequestNavigate("MainWindowSecondaryModalRegion", $"{PelvaZo.Enums.Enums.SecondaryModalType.ServiceNotRespondingDialog}View");
        }

        /// <summary>
        /// Displays 'Scanner' modal based on the scan state and phase.
        /// </summary>
        /// <param name="state">Tuple of the scan state and phase.</param>
        private void OnScanStateOrPhaseChangedEvent((ScanState state, _ScanPhase phase) state)
        {
            // UiUtils.ShowScanThreatView, given the scan service, decides whether the threat list
            // should appear.
            if (UiUtils.ShowScanThreatView(_scanService))
            {
                ShowThreatsPage();
            }
        }

        /// <summary>
        /// With no primary modal open, it publishes a Scanner modal set to the ScanStatus tab and
        /// the Threats page. With one open, it navigates to ScannerView only if that view is not
        /// already active, and no tab or page parameters are sent.
        /// </summary>
        private void ShowThreatsPage()
        {
            // If the scan isn't displayed via the Scan for threats button, or a scan hasn't been started, display the
            // primary modal.
            if (!_isPrimaryModalDisplayed)
            {
                _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(
                    PelvaZo.Enums.Enums.PrimaryModalType.Scanner,
                    new NavigationParameters
                    {
                        {"tab", PelvaZo.Enums.Enums.ScannerTab.ScanStatus},
                        {"scannerPage", ScannerEnums.ScannerPage.Threats}
                    });
            }
            else
            {
                if (!_regionManager.Regions["MainWindowPrimaryModalRegion"].ActiveViews.Any(x => x.ToString().Contains("ScannerView")))
                {
                    _regionManager.RequestNavigate("MainWindowPrimaryModalRegion", "ScannerView");
                }
            }
        }

        #endregion

        private void CheckShowTrialExpirationModal()
        {
            // The trial service decides whether the modal is due; this method only publishes it,
            // and CheckShowSubscriptionExpirationModal does the same for subscriptions.
            if (_trialService.ShowTrialExpirationModal())
            {
                _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(PelvaZo.Enums.Enums.SecondaryModalType.TrialExpiration);
            }
        }

        private void CheckShowSubscriptionExpirationModal()
        {
            if (_subscriptionService.ShowSubscriptionExpirationModal())
            {
                _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(PelvaZo.Enums.Enums.SecondaryModalType.SubscriptionExpiration);
            }
        }

        private void OnGetStartedCommand(string automationId)
        {
            // Delay that complements the animation transition.
            Task.Delay(700).ContinueWith(_ => IsWelcomeScreenDisplayed = false);
        }

        private void NavigateToDashboard()
        {
            // Blog takes precedence over InstallWithAdminLicense, and the ClassicDashboard setting
            // overrides both. For example, with Blog present and ClassicDashboard true, the result
            // is ClassicDashboardView; with neither customization nor the setting, it stays
            // DashboardView.
            var customizationTypes = _customizationService.GetCustomizations(CustomizableModule.MainWindow);
            var viewName = "DashboardView";
            
            // Dashboard -> Dashboard with blog
            if (customizationTypes.Contains(CustomizationType.Blog))
            {
                viewName = "DashboardWithBlogView";
            }
            // Dashboard -> Dashboard Teams
            else if (customizationTypes.Contains(CustomizationType.InstallWithAdminLicense))
            {
                viewName = "DashboardTeamsView";
            }
            // The general settings page turns the classic dashboard on in place of any of them.
            if (_mbSettings.GetModel<ApplicationSettings>().ClassicDashboard)
            {
                viewName = "ClassicDashboardView";
            }

            _regionManager.RequestNavigate("MainWindowContentRegion", viewName);
            // Every dashboard navigation, including refreshes, also checks the welcome tertiary
            // modal.
            DisplayWelcomeToMb5DialogIfNecessary();
        }

        private void RefreshDashboardView()
        {
            // Returns quietly when the content region is not registered yet, for example if a
            // license change arrives before the window's regions exist.
            if (!_regionManager.Regions.ContainsRegionWithName("MainWindowContentRegion"))
            {
                return;
            }

            var region = _regionManager.Regions["MainWindowContentRegion"];

            var activeView = region.ActiveViews.FirstOrDefault();
            // Acts only when one of the four dashboard views is active. Deactivating it first
            // makes NavigateToDashboard select a view again instead of leaving the old variant in
            // place.
            if (activeView is DashboardView or DashboardWithBlogView or DashboardTeamsView or ClassicDashboardView)
            {
                region.Deactivate(activeView);
                NavigateToDashboard();
            }
        }
    }
}
