/*
 * Backs the subscription page. It reads license, seat, expiry and account-owner data from the
 * license service and exposes them as bindable values. It also turns page commands into modal
 * events, confirmation dialogs, browser launches and analytics events. The constructor subscribes
 * to the license service's change events, and each handler raises PropertyChanged for the values
 * that depend on the changed data, so bindings refresh without the view model holding state of its
 * own. Two branding flags are read once from the customization service and stay fixed. Because
 * KeepAlive is false, the region drops the instance when it is deactivated, so a later visit gets
 * a new instance.
 */
using System;
using System.Linq;
using System.Windows;
using Draberia.Protection.Interop;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Interfaces;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using PelvaZo.Core.Interfaces;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels
{
    public class MySubscriptionViewModel
        : BindableBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogService _dialogService;
        private readonly ILicenseService _licenseService;
        private readonly IPoliciesService _policiesService;
        private readonly IOSFacilities _osFacilities;
        private readonly ICartUrlService _cartUrlService;
        private readonly IAmplitudeService _amplitudeService;
        /// <summary>
        /// Set once in the constructor from the Misc customizations. When true, LicenseState uses
        /// the Teams display text instead of the standard one.
        /// </summary>
        private readonly bool _isTeams;
        private readonly bool _hideRenew;

        private DelegateCommand<string> _closeCommand;
        private DelegateCommand<string> _activateSubscriptionCommand;
        private DelegateCommand<string> _deactivateSubscriptionCommand;
        private DelegateCommand<string> _deactivateTrialCommand;
        private DelegateCommand<string> _deactivatePlusTrialCommand;
        private DelegateCommand<string> _visitMyAccountCommand;
        private DelegateCommand<string> _upgradeCommand;
        private DelegateCommand<string> _renewCommand;
        private DelegateCommand<string> _addDeviceCommand;
        /// <summary>
        /// Prefix for the analytics Source field. It is joined with the command's automationId, so
        /// an automationId of "x" gives the source "MySubscriptionPage.x".
        /// </summary>
        private readonly string _rootTelemetry = "MySubscriptionPage";

        public MySubscriptionViewModel(
            IEventAggregator eventAggregator,
            IDialogService dialogService,
            ILicenseService licenseService,
            IPoliciesService policiesService,
            IOSFacilities osFacilities,
            ICartUrlService cartUrlService,
            IAmplitudeService amplitudeService,
            ICustomizationService customizationService)
        {
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            _licenseService = licenseService;
            _policiesService = policiesService;
            _osFacilities = osFacilities;
            _cartUrlService = cartUrlService;
            _amplitudeService = amplitudeService;

            // Premium and privacy state changes share one handler. That handler refreshes every
            // property derived from the license state, because most of them read both states or
            // depend on which feature set is active.
            _licenseService.LicenseStatePremiumChanged += OnLicenseStatesChanged;
            _licenseService.LicenseStatePrivacyChanged += OnLicenseStatesChanged;
            _licenseService.PremiumTrialExpirationDateChanged +=
                _ => RaisePropertyChanged(nameof(ExpirationDateTime));
            _licenseService.EntitlementTermTypeChanged +=
                _ => RaisePropertyChanged(nameof(ExpirationDateTime));
            // A change in purchased volume affects the seat total and the free-seat flag. A change
            // in used volume, in the next handler, affects the available count and the same flag.
            _licenseService.EntitlementVolumePurchasedChanged += _ =>
            {
                RaisePropertyChanged(nameof(TotalSeats));
                RaisePropertyChanged(nameof(HasUnusedSeats));
            };
            _licenseService.EntitlementVolumeUsedChanged += _ =>
            {
                RaisePropertyChanged(nameof(AvailableSeats));
                RaisePropertyChanged(nameof(HasUnusedSeats));
            };
            _licenseService.PremiumExpirationDateChanged +=
                _ => RaisePropertyChanged(nameof(ExpirationDateTime));
            _licenseService.VPNExpirationDateChanged +=
                _ => RaisePropertyChanged(nameof(ExpirationDateTime));
            _licenseService.AutoRenewChanged +=
                _ => RaisePropertyChanged(nameof(AutoRenew));
            // The three owner properties are computed from the same AccountOwnerData, so all three
            // are re-raised together.
            _licenseService.AccountOwnerDataChanged += _ =>
            {
                RaisePropertyChanged(nameof(FullName));
                RaisePropertyChanged(nameof(MaskedEmail));
                RaisePropertyChanged(nameof(HasAccountOwnerData));
            };
            // Customizations are read only here. A later change in customization is not seen until
            // a new instance is built, which happens on each navigation because KeepAlive is
            // false.
            var customizations = customizationService.GetCustomizations(CustomizableModule.Misc);
            _isTeams = customizations.Contains(CustomizationType.Teams);
            _hideRenew = customizations.Contains(CustomizationType.HideRenew);
        }

        /// <summary>
        /// Joins the first and last name with a space. If both are empty the result is " ", not an
        /// empty string.
        /// </summary>
        public string FullName =>
            $"{_licenseService.AccountOwnerData.FirstName} {_licenseService.AccountOwnerData.LastName}";

        public string MaskedEmail => _licenseService.AccountOwnerData.MaskedEmail;

        /// <summary>
        /// Uses IsNullOrWhiteSpace for the name because FullName is never empty: with no first or
        /// last name it still holds the separating space.
        /// </summary>
        public bool HasAccountOwnerData =>
            !string.IsNullOrWhiteSpace(FullName) || !string.IsNullOrEmpty(MaskedEmail);

        public bool IsLicensed =>
            _licenseService.HasPremiumFeatures || _licenseService.HasVPNFeatures;

        /// <summary>
        /// True for either trial state of the premium license, whether the trial is still valid or
        /// has expired.
        /// </summary>
        public bool IsTrialOrExpired =>
            _licenseService.LicenseStatePremium is _LicenseStateEnum.TrialExpired or _LicenseStateEnum.TrialValid;

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true only when premium and privacy are in
        /// the same trial state. For example, premium TrialValid with privacy TrialExpired gives
        /// false.
        /// </summary>
        public bool IsPlusTrialOrExpired =>
            _licenseService.LicenseStatePremium == _LicenseStateEnum.TrialExpired && _licenseService.LicenseStatePrivacy == _LicenseStateEnum.TrialExpired ||
            _licenseService.LicenseStatePremium == _LicenseStateEnum.TrialValid && _licenseService.LicenseStatePrivacy == _LicenseStateEnum.TrialValid;

        /// <summary>
        /// True for both a valid and an expired paid subscription of the premium license. In effect
        /// it marks the license as a paid subscription rather than a trial, whatever its expiry.
        /// </summary>
        public bool IsSubscriptionExpired =>
            _licenseService.LicenseStatePremium is _LicenseStateEnum.SubscriptionValid or _LicenseStateEnum.SubscriptionExpired;

        public bool CanStopTrial => _licenseService.CanStopPremiumTrial;

        /// <summary>
        /// Premium counts take priority over VPN counts. For example, 5 seats purchased and 3 used
        /// gives 2. If more seats are used than purchased the value goes negative, and
        /// HasUnusedSeats then reads false. With neither feature set the value is 0.
        /// </summary>
        public int AvailableSeats =>
            _licenseService.HasPremiumFeatures ?
                TotalSeats - _licenseService.EntitlementVolumeUsed :
                _licenseService.HasVPNFeatures ?
                    TotalSeats - _licenseService.PrivacyModule.Properties.EntitlementVolumeUsed :
                    0;

        /// <summary>
        /// Uses the same priority as AvailableSeats: premium entitlement first, then the privacy
        /// module's entitlement, otherwise 0.
        /// </summary>
        public int TotalSeats =>
            _licenseService.HasPremiumFeatures ?
                _licenseService.EntitlementVolumePurchased :
                _licenseService.HasVPNFeatures ?
                    _licenseService.PrivacyModule.Properties.EntitlementVolumePurchased :
                    0;

        public bool HasUnusedSeats => AvailableSeats > 0;

        public bool AutoRenew => _licenseService.EntitlementAutoRenew;

        public bool HideRenew => _hideRenew;

        public string LicenseState =>
            _isTeams ?
                _licenseService.LicenseStatePremium.ToTeamsDisplayLicenseString() :
                _licenseService.ToDisplayLicenseString();

        /// <summary>
        /// Chosen in this order. A VPN-only license shows the privacy expiry. A "perpetual" term
        /// shows the translated never-expires text. Otherwise a trial shows the trial expiry and a
        /// subscription shows the paid expiry. Dates are converted to local time and formatted with
        /// the default DateTime.ToString, and a missing date gives an empty string.
        /// </summary>
        public string ExpirationDateTime
        {
            get
            {
                if (!_licenseService.HasPremiumFeatures && _licenseService.HasVPNFeatures)
                    return _licenseService.PrivacyExpirationDate?.ToLocalTime().ToString() ?? string.Empty;

                if (_licenseService.EntitlementTermType == "perpetual")
                    return TranslationService.GetValue("NeverExpires");

                DateTime? time = IsTrialOrExpired
                    ? _licenseService.PremiumTrialExpirationDate?.ToLocalTime()
                    : _licenseService.PremiumExpirationDate?.ToLocalTime();
                return time != null ? time.ToString() : string.Empty;
            }
        }

        public bool KeepAlive => false;

        /// <summary>
        /// Logs each time the page is shown. The matching close event is logged in OnNavigatedFrom.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _amplitudeService.AddEvent("Show MySubscription", null);
        }

        /// <summary>
        /// Always returns true, so the region reuses the existing instance for a repeat navigation
        /// while it is alive.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _amplitudeService.AddEvent("Close MySubscription", null);
        }

        public DelegateCommand<string> CloseCommand =>
            _closeCommand ?? (_closeCommand = new DelegateCommand<string>(OnCloseCommand));

        public DelegateCommand<string> ActivateSubscriptionCommand =>
            _activateSubscriptionCommand ?? (_activateSubscriptionCommand = new DelegateCommand<string>(OnActivateSubscriptionCommand));

        public DelegateCommand<string> DeactivateSubscriptionCommand =>
            _deactivateSubscriptionCommand ?? (_deactivateSubscriptionCommand = new DelegateCommand<string>(OnDeactivateSubscriptionCommand));

        /// <summary>
        /// Can-execute is tied to CanStopTrial through ObservesCanExecute. Prism re-queries it when
        /// PropertyChanged is raised for that property name on this view model.
        /// </summary>
        public DelegateCommand<string> DeactivateTrialCommand =>
            _deactivateTrialCommand ?? (_deactivateTrialCommand = new DelegateCommand<string>(OnDeactivateTrialCommand).ObservesCanExecute(() => CanStopTrial));

        public DelegateCommand<string> DeactivatePlusTrialCommand =>
            _deactivatePlusTrialCommand ?? (_deactivatePlusTrialCommand = new DelegateCommand<string>(OnDeactivatePlusTrialCommand));

        public DelegateCommand<string> VisitMyAccountCommand =>
            _visitMyAccountCommand ?? (_visitMyAccountCommand = new DelegateCommand<string>(OnVisitMyAccountCommand));

        public DelegateCommand<string> UpgradeCommand =>
            _upgradeCommand ?? (_upgradeCommand = new DelegateCommand<string>(OnUpgradeCommand));

        public DelegateCommand<string> RenewCommand =>
            _renewCommand ?? (_renewCommand = new DelegateCommand<string>(OnRenewCommand));

        public DelegateCommand<string> AddDeviceCommand =>
            _addDeviceCommand ?? (_addDeviceCommand = new DelegateCommand<string>(OnAddDeviceCommand));

        /// <summary>
        /// Closes the primary modal that hosts this page. The automationId argument is not needed
        /// here.
        /// </summary>
        private void OnCloseCommand(string automationId)
        {
            _eventAggregator.GetEvent<ClosePrimaryModalEvent>().Publish();
        }

        private void OnActivateSubscriptionCommand(string automationId)
        {
            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>()
                .Publish(SecondaryModalType.ActivateSubscription);
        }

        private void OnDeactivateSubscriptionCommand(string automationId)
        {
            // Keys and values are read by the dialog registered as "SimpleDialog". The primary
            // button returns OK and the secondary returns Cancel, and the callback below acts only
            // on OK.
            var dialogParameters = new DialogParameters
            {
                { "header", TranslationService.GetValue("DeactivationConfirmation") },
                { "body", TranslationService.GetValue("DeactivationConfirmationBody") },
                { "buttonTextPrimary", TranslationService.GetValue("Yes") },
                { "buttonTextSecondary", TranslationService.GetValue("No") },
                { "buttonResultPrimary", ButtonResult.OK },
                { "buttonResultSecondary", ButtonResult.Cancel },
                { "title", TranslationService.GetValue("DeactivationConfirmation") },
                { "height", 210 },
                { "width", 460 },
                { "automationID", "dialogDeactivationConfirmation"}
            };

            // Deactivation and its analytics event happen only after the user confirms with OK.
            // Cancel or any other result leaves the license untouched.
            _dialogService.ShowDialog("SimpleDialog", dialogParameters, r =>
            {
                if (r.Result == ButtonResult.OK)
                {
                    _licenseService.Deactivate();
                    _amplitudeService.AddEvent("Deactivate Product", new AmplitudeEventProperties
                    {
                        Source = _rootTelemetry + "." + automationId
                    });
                }
            });
        }

        private void OnDeactivateTrialCommand(string automationId)
        {
            // Same layout as the subscription confirmation, with trial-specific body text and
            // automation ID.
            var dialogParameters = new DialogParameters
            {
                { "header", TranslationService.GetValue("DeactivationConfirmation") },
                { "body", TranslationService.GetValue("TrialDeactivationConfirmationBody") },
                { "buttonTextPrimary", TranslationService.GetValue("Yes") },
                { "buttonTextSecondary", TranslationService.GetValue("No") },
                { "buttonResultPrimary", ButtonResult.OK },
                { "buttonResultSecondary", ButtonResult.Cancel },
                { "title", TranslationService.GetValue("DeactivationConfirmation") },
                { "height", 210 },
                { "width", 460 },
                { "automationID", "dialogTrialDeactivationConfirmation" }
            };

            _dialogService.ShowDialog("SimpleDialog", dialogParameters, r =>
            {
                if (r.Result == ButtonResult.OK)
                {
                    // Ends only the premium trial module. The Plus trial path instead calls
                    // Deactivate, because there both modules are in trial.
                    _licenseService.EndTrialV2(_LicenseModule.PREMIUM);
                    _amplitudeService.AddEvent("End Trial", new AmplitudeEventProperties
                    {
                        Source = _rootTelemetry + "." + automationId
                    });
                }
            });
        }

        private void OnDeactivatePlusTrialCommand(string automationId)
        {
            // Uses taller dialog geometry and Deactivate/Cancel button labels. The result mapping
            // is the same as in the other confirmations.
            var dialogParameters = new DialogParameters
            {
                { "header", TranslationService.GetValue("PlusTrialDeactivationConfirmation") },
                { "body", TranslationService.GetValue("PlusTrialDeactivationConfirmationBody") },
                { "buttonTextPrimary", TranslationService.GetValue("Deactivate") },
                { "buttonTextSecondary", TranslationService.GetValue("Cancel") },
                { "buttonResultPrimary", ButtonResult.OK },
                { "buttonResultSecondary", ButtonResult.Cancel },
                { "title", TranslationService.GetValue("PlusTrialDeactivationConfirmation") },
                { "height", 360 },
                { "width", 460 },
                { "automationID", "dialogPlusTrialDeactivationConfirmation" },
            };

            _dialogService.ShowDialog("SimpleDialog", dialogParameters, r =>
            {
                if (r.Result == ButtonResult.OK)
                {
                    _licenseService.Deactivate();
                    _amplitudeService.AddEvent("Deactivate Product", new AmplitudeEventProperties
                    {
                        Source = _rootTelemetry + "." + automationId
                    });
                }
            });
        }

        private void OnVisitMyAccountCommand(string automationId)
        {
            // The Uri constructor throws if the built My Account link is not a valid absolute URI,
            // so the browser is not opened in that case.
            _osFacilities.OpenUrl(new Uri(UrlUtils.GetMyAccountLink(_licenseService, _policiesService)));
        }

        private void OnUpgradeCommand(string automationId)
        {
            // Builds the purchase link with a fixed source tag. The same URL is then opened and
            // recorded in the analytics event, so the log shows what the user was sent to.
            var buyUrl = _cartUrlService.BuildBuyAppUrl("mb5-my-subscription", null);
            _osFacilities.OpenUrl(new Uri(buyUrl));
            _amplitudeService.AddEvent("Launch Cart", new AmplitudeEventProperties
            {
                Source = _rootTelemetry + "." + automationId,
                Url = buyUrl
            });
        }

        /// <summary>
        /// Renewal does not open the cart directly. It shows the subscription-expired secondary
        /// modal, which handles the renewal flow.
        /// </summary>
        private void OnRenewCommand(string automationId)
        {
            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>()
                .Publish(SecondaryModalType.SubscriptionExpired);
        }

        /// <summary>
        /// Branches in order. With no license, or with any trial, the activation modal opens with
        /// isPremiumFeature set. If seats exist but none are free, for example 5 of 5 used, the
        /// seat-update modal opens. If a seat is free, for example 2 of 5 used, OS selection opens.
        /// A paid license with a total of 0 seats matches no branch and nothing happens.
        /// </summary>
        private void OnAddDeviceCommand(string automationId)
        {
            if (!_licenseService.HasPremiumFeatures && !_licenseService.HasVPNFeatures || IsTrialOrExpired)
            {
                _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(SecondaryModalType.ActivateSubscription, new NavigationParameters
                {
                    { "isPremiumFeature", true },
                    { "navigationSource", _rootTelemetry }
                });
            }
            else if (!HasUnusedSeats && TotalSeats > 0)
            {
                _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(SecondaryModalType.UpdateSeats, new NavigationParameters
                {
                    { "navigationSource", _rootTelemetry }
                });
            }
            else if (HasUnusedSeats)
            {
                _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(SecondaryModalType.SelectOS);
            }
        }

        /// <summary>
        /// Raises all state-dependent properties, whichever state changed. The new state passed in
        /// is not read, because each property queries the license service itself.
        /// </summary>
        private void OnLicenseStatesChanged(_LicenseStateEnum licenseState)
        {
            RaisePropertyChanged(nameof(LicenseState));
            RaisePropertyChanged(nameof(IsLicensed));
            RaisePropertyChanged(nameof(IsTrialOrExpired));
            RaisePropertyChanged(nameof(IsSubscriptionExpired));
            RaisePropertyChanged(nameof(ExpirationDateTime));
            RaisePropertyChanged(nameof(TotalSeats));
            RaisePropertyChanged(nameof(AvailableSeats));
            RaisePropertyChanged(nameof(HasUnusedSeats));
            RaisePropertyChanged(nameof(IsPlusTrialOrExpired));
        }
    }
}
