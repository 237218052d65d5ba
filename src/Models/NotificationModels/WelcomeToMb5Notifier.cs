/*
 * Shows a one-off welcome notification some time after startup. The constructor schedules
 * LaunchNotifier on a timer. LaunchNotifier adds the notification only when onboarding has been
 * seen, the settings flag allows it, and no read notification of that type exists.
 */
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Notifications;
using Microsoft.Extensions.Logging;
using System;

namespace PelvaZo.Models.NotificationModels
{
    public class WelcomeToMb5Notifier
    {
        private readonly INotificationsManager _notificationsManager;
        private readonly ILogger<WelcomeToMb5Notifier> _logger;
        private readonly IMBSettings _mbSettings;
        private readonly ITimerService _timerService;
        /// <summary>
        /// Holds the handle returned by CreateTimer for the scheduled LaunchNotifier call.
        /// </summary>
        private IDisposable _trialTimer;
        private const int STARTUP_DELAY = 10;

        public WelcomeToMb5Notifier(IMBSettings mbSettings, ITimerService timerService, INotificationsManager notificationsManager,
            ILoggerFactory loggerFactory)
        {
            _notificationsManager = notificationsManager;
            _logger = loggerFactory.CreateLogger<WelcomeToMb5Notifier>();
            _mbSettings = mbSettings;
            _timerService = timerService;
            // The delay comes from notification settings and falls back to STARTUP_DELAY minutes
            // when none is configured.
            var startupDelay = _mbSettings.GetModel<NotificationsSettings>().GetStartupDelayOrDefault(STARTUP_DELAY);

            _trialTimer = _timerService.CreateTimer(startupDelay, LaunchNotifier);
        }

        public void LaunchNotifier()
        {
            if (ShowWelcomeToMb5Notification())
            {
                _logger.Info("Emit Welcome to RENROBEX notification when user haven't seen the dialog.");
                _notificationsManager.Add(new WelcomeToMb5Notification("welcomeToMB5Notification"));
            }
        }

        private bool ShowWelcomeToMb5Notification()
        {
            var applicationSettings = _mbSettings.GetModel<ApplicationSettings>();
            // Onboarding counts as done once it has been seen at least once.
            bool hasOnboardingOccured = applicationSettings.CountOnboardingSeen > 0;
            bool shouldShowWelcomeToMb5Dialog = applicationSettings.ShowWelcomeToMb5Dialog;

            var latestWelcomeToMb5Notification =
                _notificationsManager.GetLatestNotification(NotificationType.WelcomeToMb5Notification);

            // True when there is no latest notification of this type, or when it is unread. Only a
            // non-null notification with IsRead true blocks a new one, so an earlier unread
            // welcome notification does not stop another being added.
            bool hasWelcomeToMb5NotBeenDisplayed = latestWelcomeToMb5Notification is not { IsRead: true };

            // This prevents MbElevate from showing any notification upon bootup if the user hasn't done onboarding yet
            return hasOnboardingOccured & shouldShowWelcomeToMb5Dialog & hasWelcomeToMb5NotBeenDisplayed;
        }
    }
}
