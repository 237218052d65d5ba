/*
 * Drives the dialog shown around the end of a premium trial. It switches between expiring and
 * expired wording, telemetry names and cart links depending on whether the license state is
 * premium-expired. Subscriptions to license-state changes and window activation exist only between
 * OnNavigatedTo and OnNavigatedFrom, and both events re-raise the bound texts so they follow the
 * current state and remaining time. The upgrade and continue-free commands may end the trial
 * through the license service, record telemetry and close the secondary modal. KeepAlive is false,
 * so the region drops this view after navigating away.
 */
using System;
using System.Linq;
using Draberia.Protection.Interop;
using PelvaZo.Core.Interfaces;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace PelvaZo.ViewModels
{
    public class TrialExpirationViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
    {
        #region Services
        private readonly IEventAggregator _eventAggregator;
        private readonly ILicenseService _licenseService;
        private readonly IAmplitudeService _amplitudeService;
        private readonly ICartUrlService _cartUrlService;
        private readonly IMBAMService _solsalixService;
        private readonly IOSFacilities _osFacilities;
        private readonly ICustomizationService _customizationService;
        #endregion
        #region Commands
        private DelegateCommand<string> _closeCommand;
        private DelegateCommand<string> _upgradeCommand;
        private DelegateCommand<string> _continueFreeCommand;
        #endregion

        #region Constructor
        public TrialExpirationViewModel(IEventAggregator eventAggregator, ILicenseService licenseService, IAmplitudeService amplitudeService, ICartUrlService cartUrlService, IMBAMService solsalixService, IOSFacilities osFacilities, ICustomizationService customizationService)
        {
            _eventAggregator = eventAggregator;
            _licenseService = licenseService;
            _amplitudeService = amplitudeService;
            _cartUrlService = cartUrlService;
            _solsalixService = solsalixService;
            _osFacilities = osFacilities;
            _customizationService = customizationService;
        }
        #endregion

        #region INavigationAware implementation
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            UpdateProperties();
            // The telemetry name depends on TrialExpired at this moment, so the show and close
            // events can carry different names if the state changes while the dialog is open.
            _amplitudeService.AddEvent("Show InAppDialog", new AmplitudeEventProperties { Content = RootTelemetry });
            // Both handlers added here are removed in OnNavigatedFrom, so each visit pairs one add
            // with one remove.
            _licenseService.LicenseStatePremiumChanged += OnLicenseStatePremiumChanged;
            _eventAggregator.GetEvent<MainWindowActivated>().Subscribe(OnWindowActivated);
        }

        #region IRegionMemberLifetime implementation

        /// <summary>
        /// Asks the region to remove this view when navigated away from instead of caching it.
        /// </summary>
        public bool KeepAlive => false;

        #endregion IRegionMemberLifetime implementation

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _amplitudeService.AddEvent("Close InAppDialog", new AmplitudeEventProperties { Content = RootTelemetry });
            _licenseService.LicenseStatePremiumChanged -= OnLicenseStatePremiumChanged;
            _eventAggregator.GetEvent<MainWindowActivated>().Unsubscribe(OnWindowActivated);
        }
        #endregion INavigationAware implementation

        #region Properties
        /// <summary>
        /// Only the premium-expired state counts; every other state, including an active trial,
        /// gets the expiring texts.
        /// </summary>
        public bool TrialExpired => _licenseService.LicenseStatePremium == _LicenseStateEnum.kLicenseStatePremiumExpired;

        public string Title
        {
            get
            {
                if (TrialExpired)
                {
                    // The localized format is passed the short product name.
                    return string.Format(TranslationService.GetValue("PremiumTrialExpiredModalTitle"), _solsalixService.ShortProductName);
                }
                else
                {
                    return GetTrialExpiringTitle();
                }
            }
        }
        public string Description
        {
            get
            {
                if (TrialExpired)
                {
                    return DescriptionForTrialExpired;
                }
                else
                {
                    return DescriptionForTrialExpiring;
                }
            }
        }
        #endregion

        #region Commands public implementation
        public DelegateCommand<string> CloseCommand => _closeCommand ??= new DelegateCommand<string>(ExecuteCloseCommand);
        public DelegateCommand<string> UpgradeCommand => _upgradeCommand ??= new DelegateCommand<string>(ExecuteUpgradeCommand);
        public DelegateCommand<string> ContinueFreeCommand => _continueFreeCommand ??= new DelegateCommand<string>(ExecuteContinueFreeCommand);
        #endregion

        #region Private Implementation
        /// <summary>
        /// Used as telemetry content and as the prefix of sources; it follows TrialExpired on every
        /// read.
        /// </summary>
        private string RootTelemetry
        {
            get
            {
                if (TrialExpired)
                {
                    return "TrialExpiredDialog";
                }
                else
                {
                    return "TrialExpiringDialog";
                }
            }
        }
        /// <summary>
        /// Teams-customized builds get the Teams text with the long product name; others get the
        /// premium-expired text with the short name.
        /// </summary>
        private string DescriptionForTrialExpired
        {
            get
            {
                if (IsTeamsProduct)
                {
                    return string.Format(TranslationService.GetValue("TeamsTrialExpiringDescription"), _solsalixService.LongProductName);
                }

                return string.Format(TranslationService.GetValue("PremiumTrialExpiredModalDescription"), _solsalixService.ShortProductName);
            }
        }

        /// <summary>
        /// The non-Teams expiring text is used as is, with no format arguments.
        /// </summary>
        private string DescriptionForTrialExpiring
        {
            get
            {
                if (IsTeamsProduct)
                {
                    return string.Format(TranslationService.GetValue("TeamsTrialExpiringDescription"), _solsalixService.LongProductName);
                }

                return TranslationService.GetValue("PremiumTrialExpiringDescription");
            }
        }

        private void ExecuteCloseCommand(string automationId)
        {
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }

        /// <summary>
        /// When already expired, the trial is ended and confirmed before the cart opens; while
        /// still expiring, the trial is left running and only the cart opens.
        /// </summary>
        private void ExecuteUpgradeCommand(string automationId)
        {
            if (TrialExpired)
            {
                _licenseService.EndTrialV2(_LicenseModule.kLicenseModulePremium);
                _amplitudeService.AddEvent("Confirm TrialExpired", new AmplitudeEventProperties { Source = $"{RootTelemetry}.{automationId}" });
            }

            // The cart source comes from two choices, Teams or not and expired or expiring, giving
            // four possible strings.
            var trialExpiredCartSource = IsTeamsProduct ? "mb5-teams-dialog-expired-trial" : "mb5-dialog-expired-trial";
            var trialExpiringCartSource = IsTeamsProduct ? "mb5-teams-dialog-expiring-trial" : "mb5-dialog-expiring-trial";
            var source = TrialExpired ? trialExpiredCartSource : trialExpiringCartSource;
            string url = _cartUrlService.BuildBuyAppUrl(source, null);
            // The Uri constructor throws on a string that isn't an absolute URI, which happens
            // before the cart telemetry is logged and the modal is closed.
            _osFacilities.OpenUrl(new Uri(url));
            _amplitudeService.AddEvent("Launch Cart", new AmplitudeEventProperties { Source = $"{RootTelemetry}.{automationId}", Url = url });
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }

        /// <summary>
        /// Ends the trial whether or not it has already expired, then logs the same confirm event
        /// as the expired upgrade path.
        /// </summary>
        private void ExecuteContinueFreeCommand(string automationId)
        {
            _licenseService.EndTrialV2(_LicenseModule.kLicenseModulePremium);
            _amplitudeService.AddEvent("Confirm TrialExpired", new AmplitudeEventProperties { Source = $"{RootTelemetry}.{automationId}" });
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }

        /// <summary>
        /// Title and Description are computed on read, so raising their names is what makes the
        /// view read them again; window activation triggers this so the day or hour count is
        /// current when the user returns.
        /// </summary>
        private void UpdateProperties()
        {
            RaisePropertyChanged(nameof(TrialExpired));
            RaisePropertyChanged(nameof(Title));
            RaisePropertyChanged(nameof(Description));
        }
        private void OnWindowActivated()
        {
            UpdateProperties();
        }
        /// <summary>
        /// The new state argument is ignored; the properties read LicenseStatePremium again.
        /// </summary>
        private void OnLicenseStatePremiumChanged(_LicenseStateEnum licenseState)
        {
            UpdateProperties();
        }
        private string GetTrialExpiringTitle()
        {
            // With no expiration date known, the title falls back to the generic about-to-end
            // text.
            if (!_licenseService.PremiumTrialExpirationDate.HasValue)
            {
                return string.Format(TranslationService.GetValue("PremiumTrialAboutToEndTitle"), _solsalixService.ShortProductName);
            }

            // Both counts round the remaining time up: 2 days 1 hour left gives daysLeft 3 and
            // hoursLeft 49.
            TimeSpan? secondsLeft = _licenseService.PremiumTrialExpirationDate - DateTime.UtcNow;
            var daysLeft = Math.Ceiling(secondsLeft.Value.TotalDays);
            var hoursLeft = Math.Ceiling(secondsLeft.Value.TotalHours);

            string title;
            // After rounding, 4 to 7 days gives the less-than-a-week title and 2 or 3 days the
            // day-count title. At 1 day or less, 23 or 24 hours gives the one-day title and 2 to
            // 22 hours the hour-count title. For example, 30 hours left rounds to 2 days and shows
            // the day count with 2.
            if (daysLeft <= 7 && daysLeft > 3)
            {
                title = TranslationService.GetValue("PremiumTrialLessThanAWeekLeftTitle");
            }
            else if (daysLeft <= 7 && daysLeft >= 2)
            {
                title = string.Format(TranslationService.GetValue("PremiumTrialEndsInDaysTitle"), _solsalixService.ShortProductName, daysLeft);
            }
            else if (daysLeft <= 1 && hoursLeft >= 23)
            {
                title = string.Format(TranslationService.GetValue("PremiumTrialEndsIn1DayTitle"), _solsalixService.ShortProductName);
            }
            else if (daysLeft <= 1 && hoursLeft > 1)
            {
                // 5.5 hours left rounds to 6, which is passed as the second format argument.
                title = string.Format(TranslationService.GetValue("PremiumTrialEndsInHoursTitle"), _solsalixService.ShortProductName, hoursLeft);
            }
            else
            {
                // Reached when more than 7 days are left, when one hour or less is left (45
                // minutes rounds to 1), or when the date is already past and both counts are zero
                // or negative.
                title = string.Format(TranslationService.GetValue("PremiumTrialAboutToEndTitle"), _solsalixService.ShortProductName);
            }

            return title;
        }

        /// <summary>
        /// Evaluated on every read; the TrustedAdvisor flag in the SecurityAdvisor customizations
        /// selects the Teams texts and cart sources here.
        /// </summary>
        private bool IsTeamsProduct => _customizationService.GetCustomizations(CustomizableModule.SecurityAdvisor).Contains(CustomizationType.TrustedAdvisor);
        #endregion
    }
}
