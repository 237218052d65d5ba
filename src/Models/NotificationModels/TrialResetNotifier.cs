/*
 * Adds a trial-available notification when a premium trial can be started again by a free-license
 * user who has finished onboarding. Unless the HideTrialResetNotifications customization is active
 * at construction, a startup timer and every PremiumTrialAvailableChanged event reporting true
 * both run LaunchNotifier. With that customization active, neither is set up, and nothing here
 * runs on its own. A 30-day lookup in the notification manager keeps a recent notification from
 * being added again.
 */
using System;
using System.Linq;
using Draberia.Protection.Interop;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Notifications;
using Microsoft.Extensions.Logging;

namespace PelvaZo.Models.NotificationModels
{
    public class TrialResetNotifier
    {
        private readonly ILicenseService _licenseService;
        private readonly INotificationsManager _notificationsManager;
        private readonly ILogger<TrialResetNotifier> _logger;
        private readonly IMBSettings _mbSettings;
        private readonly ITimerService _timerService;
        private readonly ICustomizationService _customizationService;
        private IDisposable _trialTimer;
        /// <summary>
        /// Fallback used when settings give no startup delay.
        /// </summary>
        private const int DEFAULT_STARTUP_DELAY = 15;

        public TrialResetNotifier(ILicenseService licenseService, IMBSettings mbSettings,
            ITimerService timerService, INotificationsManager notificationsManager, ILoggerFactory loggerFactory,
            ICustomizationService customizationService)
        {
            _licenseService = licenseService;
            _notificationsManager = notificationsManager;
            _logger = loggerFactory.CreateLogger<TrialResetNotifier>();
            _mbSettings = mbSettings;
            _timerService = timerService;
            _customizationService = customizationService;

            var startupDelay =
                _mbSettings.GetModel<NotificationsSettings>().GetStartupDelayOrDefault(DEFAULT_STARTUP_DELAY);

            // The customization is read only here, so changing it later has no effect on an
            // existing instance.
            if (!_customizationService.GetCustomizations(CustomizableModule.Notifications)
                .Contains(CustomizationType.HideTrialResetNotifications))
            {
                // Trigger Trial Notification after startup and whenever a trial becomes available
                _trialTimer = _timerService.CreateTimer(startupDelay, LaunchNotifier);
                _licenseService.PremiumTrialAvailableChanged += OnPremiumTrialAvailableChanged;
            }
        }

        public void LaunchNotifier()
        {
            // For Trial Reset Notification (TRN) to triggered it requires the following:
            // - Trial is available
            // - The Onboarding wizard is complete
            // - Free License is enabled
            if (_licenseService.PremiumTrialAvailable &&
                _mbSettings.GetModel<ApplicationSettings>().CountOnboardingSeen == (int) OnboardingViewAction.Complete
                && _licenseService.LicenseStatePremium == _LicenseStateEnum.LICENSE_STATE_FREE)
            {
                EmitTrialResetNotification();
            }
        }

        private void EmitTrialResetNotification()
        {
            if (!TrialResetNotificationFound())
            {
                _notificationsManager.Add(new TrialResetNotification("TrialAvailableNotification"));
            }
        }

        private bool TrialResetNotificationFound()
        {
            // The range runs from 30 days before local now up to UTC now; any TrialAvailableModule
            // notification inside it blocks a new one.
            return _notificationsManager.AnyNotificationsBetweenDays(NotificationType.TrialAvailableModule,
                DateTime.Now.AddDays(-30), DateTime.UtcNow);
        }

        private void OnPremiumTrialAvailableChanged(bool trialAvailable)
        {
            // A false value, meaning the trial is no longer available, is ignored and removes
            // nothing.
            if (trialAvailable)
            {
                _logger.Info("Emit Trial Reset Notification when trial becomes available.");
                LaunchNotifier();
            }
        }
    }
}
