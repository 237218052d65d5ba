/*
 * Backs the dialog that warns the premium subscription has expired or is about to expire. The
 * title, description and telemetry name are computed on each read from the license service, so
 * UpdateProperties only has to raise change notifications. It runs on navigation, on license state
 * changes and whenever the main window is activated. Subscriptions to those two sources are made
 * in OnNavigatedTo and removed in OnNavigatedFrom, which also send the open and close telemetry
 * events. The renew command opens a customized renewal link or, when there is none, shows the
 * subscription modal, and both paths close this dialog.
 */
using System;
using System.Linq;
using PelvaZo.Core.Interfaces;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using Draberia.Protection.Interop;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace PelvaZo.ViewModels
{
    public class SubscriptionExpirationViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILicenseService _licenseService;
        private readonly IAmplitudeService _amplitudeService;
        private readonly IOSFacilities _osFacilities;
        private readonly ICustomizationService _customizationService;

        private DelegateCommand<string> _closeCommand;
        public DelegateCommand<string> CloseCommand => _closeCommand ?? (_closeCommand = new DelegateCommand<string>(ExecuteCloseCommand));

        private DelegateCommand<string> _renewCommand;
        public DelegateCommand<string> RenewCommand => _renewCommand ?? (_renewCommand = new DelegateCommand<string>(ExecuteRenewCommand));

        /// <summary>
        /// The telemetry name follows the current state, so the open and close events can carry
        /// different names if the subscription expires while the dialog is shown.
        /// </summary>
        private string RootTelemetry => SubscriptionExpired ? "SubscriptionExpiredDialog" : "SubscriptionExpiringDialog";

        public SubscriptionExpirationViewModel(IEventAggregator eventAggregator, ILicenseService licenseService,
            IAmplitudeService amplitudeService, IOSFacilities osFacilities, ICustomizationService customizationService)
        {
            _eventAggregator = eventAggregator;
            _licenseService = licenseService;
            _amplitudeService = amplitudeService;
            _osFacilities = osFacilities;
            _customizationService = customizationService;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            UpdateProperties();
            _amplitudeService.AddEvent("Show InAppDialog", new AmplitudeEventProperties {Content = RootTelemetry});
            // Each handler added here is removed in OnNavigatedFrom; without that, the license
            // service and the aggregator would keep calling into this instance after the dialog
            // closes.
            _licenseService.LicenseStatePremiumChanged += OnLicenseStatePremiumChanged;
            _eventAggregator.GetEvent<MainWindowActivated>().Subscribe(OnWindowActivated);
        }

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

        public bool KeepAlive => false;

        public bool SubscriptionExpired => _licenseService.LicenseStatePremium == _LicenseStateEnum.LICENSE_STATE_EXPIRED;

        /// <summary>
        /// Not raised by UpdateProperties, so its value is read when bound and not refreshed later.
        /// </summary>
        public bool HideRenew => _customizationService
                .GetCustomizations(CustomizableModule.Subscription)
                .Contains(CustomizationType.SubscriptionRenewHide);

        public string Title => SubscriptionExpired ? TranslationService.GetValue("SubscriptionExpiredModalTitle") : GetSubscriptionExpiringTitle();

        public string Description => SubscriptionExpired
            ? TranslationService.GetValue("SubscriptionExpiredModalDescription")
            : TranslationService.GetValue("SubscriptionExpiringDescription");

        private void ExecuteCloseCommand(string automationId)
        {
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }
        
        private void ExecuteRenewCommand(string automationId)
        {
            // The renewal customizations may replace the license service's renew link; a null or
            // empty result means there is no link to open.
            var renewLink = _customizationService.GetCustomizations(CustomizableModule.Renewal).GetCustomizedRenewLink(_licenseService.RenewLink);

            if (!string.IsNullOrEmpty(renewLink))
            {
                // The link must parse as an absolute URI; the Uri constructor throws for a
                // malformed or relative string before telemetry is recorded.
                _osFacilities.OpenUrl(new Uri(renewLink));
                // Source joins the telemetry name and the clicked control, as in
                // SubscriptionExpiredDialog followed by a dot and the automation id.
                _amplitudeService.AddEvent("Launch Oscer Renew", new AmplitudeEventProperties {Source = RootTelemetry + "." + automationId, Url = renewLink});
            }
            else
            {
                _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(Enums.Enums.PrimaryModalType.MySubscription);
            }

            // Runs on both paths, so the dialog closes after every renew click.
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }

        private void UpdateProperties()
        {
            RaisePropertyChanged(nameof(SubscriptionExpired));
            RaisePropertyChanged(nameof(Title));
            RaisePropertyChanged(nameof(Description));
        }

        private void OnWindowActivated()
        {
            // the state of the subscription could of have changed outside of this window
            // Update properties
            UpdateProperties();
        }

        private void OnLicenseStatePremiumChanged(_LicenseStateEnum licenseState)
        {
            UpdateProperties();
        }

        private string GetSubscriptionExpiringTitle()
        {
            // With no known expiration date, the generic about-to-end title is used.
            if (_licenseService.PremiumExpirationDate is null)
            {
                return TranslationService.GetValue("SubscriptionAboutToEndTitle");
            }

            // Days and hours are rounded up. 5.5 days left gives 6 days and the expires-soon
            // title. 20 hours left gives 1 day and 20 hours, so the hours title is formatted with
            // 20. 30 minutes left gives 1 day and 1 hour and falls through to the about-to-end
            // title.
            var timeRemaining = _licenseService.PremiumExpirationDate.Value - DateTime.UtcNow;
            var daysRemaining = Math.Ceiling(timeRemaining.TotalDays);
            var hoursRemaining = Math.Ceiling(timeRemaining.TotalHours);

            string title;
            // More than 30 days, as 30.2 rounded up to 31, takes the outer else; a date already
            // passed rounds to zero or less and reaches the last inner branch; both give the
            // about-to-end title.
            if (daysRemaining <= 30) // Check if at most 30 days remain. 
            {
                if (daysRemaining > 1) // More than 1 day? Display expiring soon. Otherwise use Hours
                {
                    title = TranslationService.GetValue("SubscriptionExpiresSoonTitle");
                }
                else if (hoursRemaining > 1) // More than 1 hour? Display remaining time in Hours.
                {
                    title = string.Format(TranslationService.GetValue("SubscriptionEndsInHoursTitle"), hoursRemaining);
                }
                else
                {
                    title = TranslationService.GetValue("SubscriptionAboutToEndTitle");
                }
            }
            else
            {
                title = TranslationService.GetValue("SubscriptionAboutToEndTitle");
            }

            return title;
        }
    }
}
