using Microsoft.Extensions.Logging;
using Prism.Commands;
using PelvaZo.Services.Interfaces;
using PelvaZo.Events;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using PelvaZo.Services;
using PelvaZo.Services.Notifications;
using PelvaZo.Extensions;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Enums;
using PelvaZo.UICommon;
using System.Linq;
using PelvaZo.Services.Dto.Models;
using Draberia.Protection.Interop;
using PelvaZo.Core.Interfaces;
using Prism.Mvvm;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// Header view model. It reflects license, trial and notification state and opens the header's
    /// dialogs through event-aggregator modal events.
    /// </summary>
    public class MainHeaderViewModel : BindableBase
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILicenseService _licenseService;
        private readonly IOSFacilities _osFacilities;
        private readonly IPoliciesService _policiesService;
        private readonly IDialogService _dialogService;
        private readonly INotificationsManager _notificationsManager;
        private readonly IAmplitudeService _amplitudeService;
        private readonly ICartUrlService _cartUrlService;
        private readonly ICustomizationService _customizationService;
        private readonly ILogger<MainHeaderViewModel> _logger;
        private DelegateCommand _viewAboutCommand;
        private DelegateCommand _showNotificationsCommand;
        private DelegateCommand _viewHelpCommand;
        private DelegateCommand _viewMySubscriptionCommand;
        private DelegateCommand _viewTutorialCommand;
        private DelegateCommand _renewCommand;
        private DelegateCommand _buyNowCommand;
        private DelegateCommand _activateSubscriptionCommand;
        private bool _isNotificationsCenterOpened;
        private readonly string _rootTelemetry = "mainHeader.";

        public MainHeaderViewModel(
            IEventAggregator eventAggregator, 
            ILicenseService licenseService,
            IOSFacilities osFacilities,
            IPoliciesService policiesService,
            IDialogService dialogService,
            INotificationsManager notificationsManager,
            IAmplitudeService amplitudeService,
            ICartUrlService cartUrlService,
            ILoggerFactory loggerFactory,
            ICustomizationService customizationService)
        {
            _eventAggregator = eventAggregator;
            _licenseService = licenseService;
            _osFacilities = osFacilities;
            _policiesService = policiesService;
            _dialogService = dialogService;
            _notificationsManager = notificationsManager;
            _amplitudeService = amplitudeService;
            _cartUrlService = cartUrlService;
            _customizationService = customizationService;
            _logger = loggerFactory.CreateLogger<MainHeaderViewModel>();

            // Only notifications that pass Filter mark the header as unread, and the callback runs
            // on the UI thread.
            _notificationsManager.SubscribeOnUiThread<IRawNotification>(ItemChangeType.Create, _ => { OnReadStateChanged(); }, item => item, Filter);

            // Every property derived from the premium license state is re-raised here, because
            // none of them store a value.
            _licenseService.LicenseStatePremiumChanged += _ =>
            {
                RaisePropertyChanged("Entitlement");
                RaisePropertyChanged("SubscriptionExpired");
                RaisePropertyChanged("IsNotLicensed");
                RaisePropertyChanged("TrialExpiresInDays");
                RaisePropertyChanged("ShowTrialBadge");
                RaisePropertyChanged(nameof(TrialExpired)); 
            };
            // VPN features change IsNotLicensed and the entitlement text, and ShowTrialBadge is
            // refreshed alongside them.
            _licenseService.HasVPNFeaturesChanged += _ =>
            {
                RaisePropertyChanged("Entitlement");
                RaisePropertyChanged("IsNotLicensed");
                RaisePropertyChanged("ShowTrialBadge");
            };
            // These properties return translated text, so they are re-raised when the display
            // language changes.
            _policiesService.DisplayLanguageChanged += _ =>
            {
                RaisePropertyChanged("Entitlement");
                RaisePropertyChanged("TrialExpiresInDays");
                RaisePropertyChanged("ShowTrialBadge");
            };
            // This flag lets ShowNotifications skip a second open and lets Filter ignore new
            // notifications while the center is showing.
            _eventAggregator.GetEvent<NotificationsCenterOpenedEvent>().Subscribe(() => { _isNotificationsCenterOpened = true; });
            _eventAggregator.GetEvent<NotificationsCenterClosedEvent>().Subscribe(() => { _isNotificationsCenterOpened = false; });
            _licenseService.PremiumTrialExpirationDateChanged += _ =>
            {
                RaisePropertyChanged("TrialExpiresInDays");
                RaisePropertyChanged("ShowTrialBadge");
            };
            // The days left depend on the current time, so activating the window recomputes them
            // even when no license event has fired.
            _eventAggregator.GetEvent<MainWindowActivated>().Subscribe(() =>
            {
                RaisePropertyChanged("TrialExpiresInDays");
                RaisePropertyChanged("ShowTrialBadge");
            });
        }

        /// <summary>
        /// Gets the <see cref="DelegateCommand"/> for View About.
        /// </summary>
        /// <value>
        /// The <see cref="DelegateCommand"/> for View About.
        /// </value>
        public DelegateCommand ViewAboutCommand
        {
            get { return _viewAboutCommand ?? (_viewAboutCommand = new DelegateCommand(OnViewAboutCommand)); }
        }

        /// <summary>
        /// Gets the show notifications command.
        /// </summary>
        /// <value>
        /// The show notifications command.
        /// </value>
        public DelegateCommand ShowNotificationsCommand
        {
            get
            {
                return _showNotificationsCommand ?? (_showNotificationsCommand = new DelegateCommand(ShowNotifications));
            }
        }

        /// <summary>
        /// Gets the view help command.
        /// </summary>
        /// <value>
        /// The view help command.
        /// </value>
        public DelegateCommand ViewHelpCommand
        {
            get { return _viewHelpCommand ?? (_viewHelpCommand = new DelegateCommand(OnViewHelpCommand)); }
        }

        /// <summary>
        /// Gets the view my subscription command.
        /// </summary>
        /// <value>
        /// The view my subscription command.
        /// </value>
        public DelegateCommand ViewMySubscriptionCommand
        {
            get { return _viewMySubscriptionCommand ?? (_viewMySubscriptionCommand = new DelegateCommand(OnViewMySubscriptionCommand)); }
        }

        public DelegateCommand ViewTutorialCommand
        {
            get { return _viewTutorialCommand ?? (_viewTutorialCommand = new DelegateCommand(OnViewTutorialCommand)); }
        }

        /// <summary>
        /// Gets the renew command.
        /// </summary>
        /// <value>
        /// The renew command.
        /// </value>
        public DelegateCommand RenewCommand
        {
            get { return _renewCommand ?? (_renewCommand = new DelegateCommand(OnRenewCommand)); }
        }

        /// <summary>
        /// Gets the Buy Now command.
        /// </summary>
        /// <value>
        /// The Buy Now command.
        /// </value>
        public DelegateCommand BuyNowCommand
        {
            get { return _buyNowCommand ?? (_buyNowCommand = new DelegateCommand(OnBuyNowCommand)); }
        }

        /// <summary>
        /// Gets the Activate Subscription command.
        /// </summary>
        /// <value>
        /// The Activate Subscription command.
        /// </value>
        public DelegateCommand ActivateSubscriptionCommand
        {
            get { return _activateSubscriptionCommand ?? (_activateSubscriptionCommand = new DelegateCommand(OnActivateSubscriptionCommand)); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the notifications have been read.
        /// </summary>
        /// <value>
        /// A value indicating whether the notifications have been read.
        /// </value>
        public bool AreNotificationsRead
        {
            get
            {
                return _notificationsManager.AreNotificationsViewed;
            }
            set
            {
                _notificationsManager.AreNotificationsViewed = value;
                RaisePropertyChanged("AreNotificationsRead");
            }
        }

        /// <summary>
        /// Gets the user's entitlement.
        /// </summary>
        /// <value>
        /// The user's entitlement.
        /// </value>
        public string Entitlement => GetEntitlementText();

        /// <summary>
        /// Gets a value indicating whether the subscription has expired.
        /// </summary>
        /// <value>
        /// A value indicating whether the subscription has expired.
        /// </value>
        public bool SubscriptionExpired => _licenseService.LicenseStatePremium == _LicenseStateEnum.Expired || _licenseService.LicenseStatePremium == _LicenseStateEnum.Transitioning;

        /// <summary>
        /// Gets a value indicating whether the premium license is not licensed.
        /// </summary>
        /// <value>
        /// A value indicating whether the premium license is not licensed.
        /// </value>
        public bool IsNotLicensed => _licenseService.LicenseStatePremium is _LicenseStateEnum.NotLicensed or _LicenseStateEnum.TrialExpired or _LicenseStateEnum.Trial && !_licenseService.HasVPNFeatures;

        /// <summary>
        /// Gets a value indicating whether the renew button should be hidden.
        /// </summary>
        /// <value>
        /// A value indicating whether the renew button should be hidden.
        /// </value>
        public bool HideRenew => _customizationService.GetCustomizations(CustomizableModule.PelvaZo).Contains(CustomizationType.HideRenew);

        /// <summary>
        /// Gets a value indicating whether the trial badge is to be shown.
        /// </summary>
        public bool ShowTrialBadge => 
            _licenseService.LicenseStatePremium == _LicenseStateEnum.Trial &&
            !string.IsNullOrEmpty(TrialExpiresInDays) &&
            !_licenseService.IsPlusTrial;

        /// <summary>
        /// Gets a value indicating whether the trial has expired.
        /// </summary>
        public bool TrialExpired => _licenseService.LicenseStatePremium == _LicenseStateEnum.TrialExpired;

        /// <summary>
        /// Get the calendar days left of a Trial subscription.
        /// </summary>
        /// <returns>The string version of the remaining days.</returns>
        public string TrialExpiresInDays
        {
            get
            {
                // The day count is 0 when there is no date or the date has passed, and it never
                // exceeds 14.
                int days = GetTrialExpirationDays();
                // For example, 3 days gives the formatted "ExpiresInXDays" text with 3, 1 gives
                // "ExpiresToday", and 0 gives an empty string.
                string trialExpiresIn = days switch
                {
                    > 1 => string.Format(TranslationService.GetValue("ExpiresInXDays"), days),
                    1 => TranslationService.GetValue("ExpiresToday"),
                    _ => string.Empty,
                };

                return trialExpiresIn;
            }
        }

        /// <summary>
        /// Called when ViewAboutCommand.
        /// </summary>
        private void OnViewAboutCommand()
        {
            // Open modals are closed before the new one is published, so the new modal is not
            // closed straight after it opens.
            CloseModals();
            _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(Enums.Enums.PrimaryModalType.About);
        }

        /// <summary>
        /// Called when ViewHelpCommand.
        /// </summary>
        private void OnViewHelpCommand()
        {
            CloseModals();
            _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(Enums.Enums.PrimaryModalType.Help);
        }

        /// <summary>
        /// Shows the notifications.
        /// </summary>
        private void ShowNotifications()
        {
            // If the center is already open, returning early avoids closing and reopening it.
            if (_isNotificationsCenterOpened)
            {
                return;
            }

            CloseModals();
            _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(Enums.Enums.PrimaryModalType.Notifications);
            AreNotificationsRead = true;
        }

        /// <summary>
        /// Called when ViewMySubscriptionCommand.
        /// </summary>
        private void OnViewMySubscriptionCommand()
        {
            // When the tamper protection lock reports it is enabled, the subscription modal is not
            // opened and no license check runs.
            if (TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)TamperProtectionMask.Service))
            {
                return;
            }

            _licenseService.Check();
            CloseModals();
            _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(Enums.Enums.PrimaryModalType.MySubscription);
        }

        private void OnViewTutorialCommand()
        {
            CloseModals();
            _amplitudeService.AddEvent("Show DashboardTutorial");
            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(Enums.Enums.SecondaryModalType.WelcomeTutorial);
        }

        /// <summary>
        /// Called when RenewCommand.
        /// </summary>
        private void OnRenewCommand()
        {
            CloseModals();
            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(Enums.Enums.SecondaryModalType.SubscriptionExpired);
        }

        /// <summary>
        /// This passes only while the notifications center is closed, and only for types ordered
        /// below EulaUpdated plus DiscountOffer1. It relies on the enum's ordering.
        /// </summary>
        private bool Filter(IRawNotification rawNotification)
        {
            return !_isNotificationsCenterOpened && (rawNotification.NotificationType < NotificationType.EulaUpdated || rawNotification.NotificationType == NotificationType.DiscountOffer1);
        }

        private void OnReadStateChanged()
        {
            // The setter also raises AreNotificationsRead, so the unread indicator updates.
            AreNotificationsRead = false;
        }

        /// <summary>
        /// Called when BuyNowCommand.
        /// </summary>
        private void OnBuyNowCommand()
        {
            var cartUrl = _cartUrlService.BuildBuyAppUrl("mb5-header-buynow");
            // `new Uri` throws if the built URL is not absolute and well formed, and in that case
            // no telemetry event is sent.
            _osFacilities.OpenUrl(new Uri(cartUrl));
            _amplitudeService.AddEvent("Launch Cart", new AmplitudeEventProperties()
            {
                Source = $"{_rootTelemetry}buttonBuyNow",
                Url = cartUrl
            });
        }

        /// <summary>
        /// Called when ActivateSubscriptionCommand.
        /// </summary>
        private void OnActivateSubscriptionCommand()
        {
            CloseModals();
            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(Enums.Enums.SecondaryModalType.ActivateSubscription);
        }

        /// <summary>
        /// Returns the whole days left, counted in UTC against the license's expiration date.
        /// </summary>
        private int GetTrialExpirationDays()
        {
            if (!_licenseService.PremiumTrialExpirationDate.HasValue)
            {
                _logger.LogDebug($"There is no trial expiration date set");
                return 0;
            }

            DateTime trialExpirationDate = _licenseService.PremiumTrialExpirationDate.Value;
            _logger.LogDebug($"Trial expires on [{trialExpirationDate}]");

            // The expiration date is compared with UtcNow, so it is taken to be in UTC.
            TimeSpan time = trialExpirationDate - DateTime.UtcNow;

            if (TimeSpan.Zero >= time)
            {
                return 0;
            }

            // Any part of a day rounds up. For example, 1.2 days gives 2 and 0.3 days gives 1
            // ("ExpiresToday"). 20 days is capped to 14.
            int days = (int)Math.Ceiling(time.TotalDays);
            return Math.Min(14, days);
        }

        /// <summary>
        /// Close all modals 
        /// </summary>        
        private void CloseModals()
        {
            _eventAggregator.GetEvent<ClosePrimaryModalEvent>().Publish();
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }

        /// <summary>
        /// Gets the user's entitlement.
        /// </summary>
        /// <value>
        /// The user's entitlement.
        /// </value>
        private string GetEntitlementText()
        {
            // Teams customization replaces the standard entitlement text with only "Free" or
            // "Teams".
            bool isTeams = _customizationService.GetCustomizations(CustomizableModule.PelvaZo).Contains(CustomizationType.Teams);
            if (!isTeams)
            {
                return UiUtils.GetEntitlementString(_licenseService);               
            }

            return GetEntitlementTextForTeams();
        }

        private string GetEntitlementTextForTeams()
        {
            // Every state other than NotLicensed, including expired and trial states, shows
            // "Teams".
            return _licenseService.LicenseStatePremium is _LicenseStateEnum.NotLicensed
                ? TranslationService.GetValue("Free")
                : TranslationService.GetValue("Teams");
        }
    }
}
