/*
 * Shows a security advisor notification when monitored items have warnings that are not ignored.
 * It shows at most one every seven days and none in the first week after a clean installation.
 * LaunchNotifier first runs after a startup delay read from NotificationsSettings. It runs again
 * from its own timer and, after the first run, on every NewProblem event from the advisor service.
 * Each run decides under a lock whether to show a notification and whether a follow-up check is
 * needed. ScheduleNextCheck then replaces the single timer with one aimed at the end of the
 * install week or of the seven-day debounce.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Logging;
using PelvaZo.Core.Interfaces;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Notifications;
using System.Windows.Threading;

namespace PelvaZo.Models.NotificationModels
{
    public class SecurityAdvisorNotifier 
    {
        /// <summary>
        /// Used when NotificationsSettings supplies no startup delay of its own.
        /// </summary>
        private const int DEFAULT_STARTUP_DELAY_MINUTES = 15;
        private const int NOTIFICATION_DEBOUNCE_DAYS = 7;

        private readonly string _rootTelemetry = "SecurityAdvisorNotification";
        /// <summary>
        /// Serializes LaunchNotifier, which can be entered from timer callbacks and from NewProblem
        /// events.
        /// </summary>
        private readonly object _locker = new object();
        private readonly INotificationsManager _notificationsManager;
        private readonly IMBSettings _mbSettings;
        private readonly ISecurityAdvisorService _securityAdvisorService;
        private readonly IOSFacilities _osFacilities;
        private readonly ILogger _logger;
        private readonly ITimerService _timerService;
        
        /// <summary>
        /// The NewProblem handler is attached only during the first run, so problems raised before
        /// the startup delay ends do not trigger a check.
        /// </summary>
        private bool _firstRun = true;
        private IDisposable _timer;

        public SecurityAdvisorNotifier(
            INotificationsManager notificationsManager,
            ILoggerFactory loggerFactory,
            IMBSettings mbSettings,
            ISecurityAdvisorService securityAdvisorService,
            IOSFacilities osFacilities,
            ITimerService timerService)
        {
            _notificationsManager = notificationsManager;
            _mbSettings = mbSettings;
            _securityAdvisorService = securityAdvisorService;
            _osFacilities = osFacilities;
            _logger = loggerFactory.CreateLogger<SecurityAdvisorNotifier>();
            _timerService = timerService;

            var startDelay = _mbSettings.GetModel<NotificationsSettings>().GetStartupDelayOrDefault(DEFAULT_STARTUP_DELAY_MINUTES);
            _timer = _timerService.CreateTimer(startDelay,
                                               () => LaunchNotifier(),
                                               onException: null,
                                               onCanceled: null,
                                               name: null);
        }

        public void LaunchNotifier()
        {
            lock (_locker)
            {
                // A notification can only be shown when unignored warnings exist, so when it is
                // shown the || below skips ShouldScheduleNextCheck and a next check is scheduled.
                // Otherwise a check is scheduled only while such warnings remain.
                bool scheduleNextNotification = CanShowNotification();
                if (scheduleNextNotification)
                {
                    ShowNotification();
                }

                // Schuedule a next only if necessary
                if (scheduleNextNotification || ShouldScheduleNextCheck())
                {
                    ScheduleNextCheck();
                }

                if (_firstRun)
                {
                    _securityAdvisorService.NewProblem += (_) => LaunchNotifier();
                    _firstRun = false;
                }
            }
        }

        private void ShowNotification()
        {
            _logger.Info("Showing Trusted Advisor notification.");
            var notification = new SecurityAdvisorNotification(_rootTelemetry);
            _notificationsManager.Add(notification);
            // Recording the time starts the seven-day debounce that both CanShowNotification and
            // ScheduleNextCheck measure from.
            _mbSettings.AddOrUpdate<SecurityAdvisorSettings>(x => x.LastNotificationShown = DateTime.UtcNow);
        }

        private bool CanShowNotification()
        {
            var settings = _mbSettings.GetModel<SecurityAdvisorSettings>();
            if (!settings.SecurityAdvisorNotification)
            {
                _logger.Info("Trusted Advisor notification setting is disabled, not showing notification.");
                return false;
            }

            //if TA notification was show less than 7 days ago, not showing one
            if (settings.LastNotificationShown.AddDays(NOTIFICATION_DEBOUNCE_DAYS) > DateTime.UtcNow)
            {
                _logger.Info($"Trusted Advisor was shown in the last {NOTIFICATION_DEBOUNCE_DAYS} days, not showing notification.");
                return false;
            }

            //if not a week has passed since installation, not showing TA notification
            if ((DateTime.UtcNow - _osFacilities.GetCleanInstallationDateTime().ToUniversalTime()).Days < 7)
            {
                // TimeSpan.Days counts whole days only, so 6 days 23 hours since installation
                // still counts as 6 and blocks the notification.
                _logger.Info("A week has not passed since installation, not showing Trusted Advisor notification.");
                return false;
            }

            // Reached only after the setting, debounce and install-age checks pass; the result
            // then depends only on whether any monitored item is in Warning and not ignored.
            return _securityAdvisorService.MonitoredItems.Any(item => item.State == Core.SecurityAdvisorEnums.ItemState.Warning && !item.Ignored);
        }

        private bool ShouldScheduleNextCheck()
        {
            var settings = _mbSettings.GetModel<SecurityAdvisorSettings>();
            // With notifications disabled, no timer is rearmed, so a later run can come only from
            // a NewProblem event once that handler is attached.
            if (!settings.SecurityAdvisorNotification)
            {
                _logger.Info("Trusted Advisor notification setting is disabled, not showing notification.");
                return false;
            }

            bool taProblemsDetected = _securityAdvisorService.MonitoredItems.Any(item => item.State == Core.SecurityAdvisorEnums.ItemState.Warning && !item.Ignored);

            if (taProblemsDetected)
            {
                _logger.Info("Trusted Advisor issues detected.");
                return true;
            }
            return false;
        }

        private void ScheduleNextCheck()
        {
            // Dispose the timer so we don't have a chance of scheduling a new one while an old one is still running
            _timer?.Dispose();

            //we schedule the next notification a week from installation
            TimeSpan nextTimer;
            // Example: an installation 3 days ago gives a wait of about 4 days; one 10 days ago,
            // with the last notification 2 days ago, gives about 5 days.
            DateTime installationTime = _osFacilities.GetCleanInstallationDateTime().ToUniversalTime();
            if (installationTime.AddDays(7) > DateTime.UtcNow)
            {
                nextTimer = installationTime.AddDays(7) - DateTime.UtcNow;
            }
            else
            {
                //or a week from last notification;
                TimeSpan untilDebounceEnds = _mbSettings.GetModel<SecurityAdvisorSettings>().LastNotificationShown.AddDays(NOTIFICATION_DEBOUNCE_DAYS) - DateTime.UtcNow;
                // If the debounce has already ended because the last notification is more than
                // seven days old, a full seven days is used instead of a zero or negative wait.
                nextTimer = untilDebounceEnds > TimeSpan.Zero ? untilDebounceEnds : TimeSpan.FromDays(NOTIFICATION_DEBOUNCE_DAYS);
            }

            _timer = _timerService.CreateTimer(nextTimer,
                                               () => LaunchNotifier(),
                                               onException: null,
                                               onCanceled: null,
                                               name: null);

            _logger.Info($"Next TA notification check scheduled in [{nextTimer}]");
        }
    }
}
