/*
 * Schedules and emits trial lifecycle notifications for fixed windows of days left before the
 * premium trial expires. A startup timer and premium license state changes both call
 * LaunchNotifier. It runs only while the premium license state is active and IsPlusTrial is false.
 * It maps the time left to the current window, emits through EmitLifecycleNotification, then
 * rearms _timer for the start of the next window. No record of which windows already fired is kept
 * here; repeats are filtered by asking the notification manager for earlier lifecycle
 * notifications in the same date range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draberia.Protection.Interop;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Iris;
using PelvaZo.Services.Notifications;
using Microsoft.Extensions.Logging;

namespace PelvaZo.Models.NotificationModels
{
    public class TrialLifecycleNotifier
    {
        private readonly ILicenseService _licenseService;
        private readonly INotificationsManager _notificationsManager;
        private readonly ITimerService _timerService;
        private readonly IMBSettings _mbSettings;
        private readonly ICustomizationService _customizationService;
        private readonly ILogger<TrialLifecycleNotifier> _logger;
        private readonly IDateTimeService _dateTimeService;
        /// <summary>
        /// Pending check timer; set by the constructor for startup, then disposed and replaced by
        /// UpdateLifecycleTimerCheck whenever a later window exists.
        /// </summary>
        private IDisposable _timer;
        /// <summary>
        /// Fallback passed to GetStartupDelayOrDefault when settings give no startup delay for the
        /// first check.
        /// </summary>
        private const int DEFAULT_STARTUP_DELAY = 15;

        /// <summary>
        /// A type applies while days left is at most start and more than end, so 12.5 days left
        /// falls in Day2's (13, 12). No window covers more than 7 and up to 8 days left, so 7.5
        /// days matches nothing. GetNextNotificationIntervalData walks entries by position with
        /// ElementAt, so it relies on enumeration following this listed order, from most to fewest
        /// days left.
        /// </summary>
        private readonly IReadOnlyDictionary<LifecycleNotificationType, (int start, int end)>
            _intervals = new Dictionary<LifecycleNotificationType, (int, int)>
            {
                {LifecycleNotificationType.Day2, (13, 12)},
                {LifecycleNotificationType.Day3, (12, 11)},
                {LifecycleNotificationType.Day4, (11, 10)},
                {LifecycleNotificationType.Day5, (10, 9)},
                {LifecycleNotificationType.Day6, (9, 8)},
                {LifecycleNotificationType.Day8, (7, 6)}
            };

        public TrialLifecycleNotifier(ILicenseService licenseService, INotificationsManager notificationsManager,
            ILoggerFactory loggerFactory, ITimerService timerService, IMBSettings mbSettings,
            ICustomizationService customizationService, IDateTimeService dateTimeService)
        {
            _licenseService = licenseService;
            _notificationsManager = notificationsManager;
            _timerService = timerService;
            _mbSettings = mbSettings;
            _logger = loggerFactory.CreateLogger<TrialLifecycleNotifier>();
            _customizationService = customizationService;
            _dateTimeService = dateTimeService;

            // Start a one-time timer for LCM check
            var startupDelay = _mbSettings.GetModel<NotificationsSettings>().GetStartupDelayOrDefault(DEFAULT_STARTUP_DELAY);
            // The name identifies this timer; UpdateLifecycleTimerCheck disposes it and creates
            // the next one under the same name.
            _timer = _timerService.CreateTimer(startupDelay, LaunchNotifier, name: nameof(TrialLifecycleNotifier));

            // Subscribe to LCM-relevant events
            _licenseService.LicenseStatePremiumChanged += OnLicenseStateChanged;
        }

        public void LaunchNotifier()
        {
            _logger.Info("Trial Lifecycle Notification check starting");

            // Outside the premium state, or during a Plus trial, nothing is emitted and _timer is
            // not rearmed.
            if (_licenseService.LicenseStatePremium == _LicenseStateEnum.LICENSE_STATE_PREMIUM &&
                !_licenseService.IsPlusTrial)
            {
                if (TryGetNotificationTypeAndInterval(_dateTimeService.UtcNow, out var notificationType,
                    out var start, out var end))
                {
                    EmitLifecycleNotification(notificationType, start, end);
                }

                // Rearming happens even when no window is current: with 14 days left nothing is
                // emitted, but the Day2 check is scheduled one day later.
                UpdateLifecycleTimerCheck();
            }

            _logger.Info("Trial Lifecycle Notification check completed");
        }

        private void EmitLifecycleNotification(LifecycleNotificationType notificationType, DateTime start, DateTime end)
        {
            // Duplicate guard: a lifecycle notification already recorded between the window's
            // absolute start and end means this window was handled, so a restart or repeated
            // license event inside the window adds nothing.
            if (_notificationsManager.AnyNotificationsInRange(NotificationType.LifecycleModule, start, end))
            {
                _logger.Info($"LCM was previously triggered for interval [{start} - {end}]. Skipping...");
                return;
            }

            // Only Day3 and Day8 are gated by the marketing setting; the other types ignore it.
            if (_mbSettings.GetModel<NotificationsSettings>().MarketingNotifications == false &&
                (notificationType == LifecycleNotificationType.Day3 ||
                 notificationType == LifecycleNotificationType.Day8))
            {
                _logger.Info(
                    $"Skipped showing Trial Lifecycle Notification type: {notificationType}. User has disabled Marketing Notifications.");
                return;
            }

            // Read once so the hide check and the control-telemetry flag below see the same
            // customization set.
            var activeCustomizations = _customizationService.GetCustomizations(CustomizableModule.Notifications);

            if (activeCustomizations.Contains(CustomizationType.HideLifecycleNotifications))
            {
                _logger.Info(
                    $"Skipped showing Trial Lifecycle Notification: {notificationType}. Customization turned this off via client flag.");
                return;
            }

            // TurnOffTrialNotifications does not suppress the notification here; through Create it
            // only tags it with the control variant and experiment name.
            var notification = Create(notificationType,
                activeCustomizations.Contains(CustomizationType.TurnOffTrialNotifications));
            _notificationsManager.Add(notification);
        }

        private TrialLifecycleNotification Create(LifecycleNotificationType type, bool hasControlTelemetry)
        {
            // Without the control flag, Variant and ExperimentId are both set to empty strings.
            return new TrialLifecycleNotification(GetTelemetryStringFromType(type), type)
            {
                Variant = hasControlTelemetry ? ClientFlagStrings.ControlVariantTelemetryString : string.Empty,
                ExperimentId = hasControlTelemetry
                    ? ClientFlagStrings.TurnOffTrialNotificationExperimentName
                    : string.Empty
            };
        }

        private void UpdateLifecycleTimerCheck()
        {
            var nowUtc = _dateTimeService.UtcNow;

            // Check if there is a future timer to trigger
            if (!TryGetNextNotificationStartInterval(nowUtc, out var nextStart))
            {
                // Returning here leaves _timer untouched, so once the last window is reached no
                // further check is scheduled from this path.
                _logger.Info("No need for LCM timer anymore");
                return;
            }

            // Delay to the next window's start: with 12.5 days left, Day3 opens at expiry minus 12
            // days, so 0.5 days from now.
            var timeSpanUntilNextNotificationStart = nextStart - nowUtc;

            // The previous timer is disposed before the field is overwritten, so the reference to
            // it is not lost.
            _timer?.Dispose();
            _timer = _timerService.CreateTimer(timeSpanUntilNextNotificationStart, LaunchNotifier,
                name: nameof(TrialLifecycleNotifier));
            _logger.Info($"Next Trial Lifecycle Notification check scheduled in [{timeSpanUntilNextNotificationStart}]");
        }

        /// <summary>
        /// Returns the first window with start ≥ days left &gt; end, using fractional TotalDays.
        /// Exactly 12.0 days fails Day2 (12 &gt; 12 is false) and matches Day3 (12 ≥ 12 &gt; 11).
        /// With no match, such as 13.5 or 7.5 days, it yields None and (0, 0).
        /// </summary>
        private (LifecycleNotificationType type, (int start, int end) interval) GetNotificationIntervalData(
            TimeSpan timeLeftInTrial)
        {
            foreach (var (type, interval) in _intervals)
            {
                if (interval.start >= timeLeftInTrial.TotalDays &&
                    timeLeftInTrial.TotalDays > interval.end)
                {
                    return (type, interval);
                }
            }

            return (LifecycleNotificationType.None, (0, 0));
        }

        /// <summary>
        /// Finds the window whose start is the next boundary to wait for by pairing each entry with
        /// its successor. Before a window (days left &gt; start) it returns that window; inside it,
        /// or in the gap after it, it returns the successor. Traced: 14 days gives Day2, 12.5 gives
        /// Day3, and 7.5 gives Day8. Inside Day8 or below 6 days no pair matches, and None ends
        /// scheduling.
        /// </summary>
        private (LifecycleNotificationType type, (int start, int end) interval) GetNextNotificationIntervalData(
            TimeSpan timeLeftInTrial)
        {
            for (int i = 0; i < _intervals.Count - 1; i++)
            {
                var (type, interval) = _intervals.ElementAt(i);
                var (nextType, nextInterval) = _intervals.ElementAt(i + 1);

                if (timeLeftInTrial.TotalDays > interval.start)
                {
                    return (type, interval);
                }

                if (interval.start >= timeLeftInTrial.TotalDays &&
                    timeLeftInTrial.TotalDays > interval.end)
                {
                    return (nextType, nextInterval);
                }

                // This can hold only where a gap separates windows; for adjacent windows end
                // equals the next start, so end ≥ days > end is impossible. Here it catches the
                // Day6-to-Day8 gap, e.g. 8 ≥ 7.5 > 7.
                if (interval.end >= timeLeftInTrial.TotalDays &&
                    timeLeftInTrial.TotalDays > nextInterval.start)
                {
                    return (nextType, nextInterval);
                }
            }

            return (LifecycleNotificationType.None, (0, 0));
        }

        /// <summary>
        /// Time left is the expiration date minus the given UTC time. It returns false when the
        /// license service has no expiration date or the result is negative. Exactly zero still
        /// returns true, but no window matches it.
        /// </summary>
        private bool TryGetTimeLeftInPremiumTrial(DateTime utcDateTime, out DateTime premiumTrialExpirationDate,
            out TimeSpan timeLeftInTrial)
        {
            // Out values must be assigned before the early returns; both callers return false at
            // once in that case and never read them.
            premiumTrialExpirationDate = new DateTime();
            timeLeftInTrial = new TimeSpan();

            if (_licenseService.PremiumTrialExpirationDate == null)
            {
                _logger.Warning("Premium trial expiration date is null.");
                return false;
            }

            premiumTrialExpirationDate = _licenseService.PremiumTrialExpirationDate.Value;

            // Find days left in Trial 
            timeLeftInTrial = premiumTrialExpirationDate - utcDateTime;

            if (timeLeftInTrial < TimeSpan.Zero)
            {
                _logger.Warning($"Premium trial already expired on [{premiumTrialExpirationDate}]");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Turns the current window's day offsets into absolute dates, with start the earlier one.
        /// With expiry E and 12.5 days left, Day2 gives start = E − 13 days and end = E − 12 days,
        /// the range EmitLifecycleNotification searches.
        /// </summary>
        private bool TryGetNotificationTypeAndInterval(DateTime utcDateTime, out LifecycleNotificationType type,
            out DateTime start, out DateTime end)
        {
            start = new DateTime();
            end = new DateTime();
            type = LifecycleNotificationType.None;

            if (!TryGetTimeLeftInPremiumTrial(utcDateTime, out var premiumTrialExpirationDate, out var timeLeftInTrial))
            {
                return false;
            }

            // Retrieve the corresponding notification type and interval
            (type, var interval) = GetNotificationIntervalData(timeLeftInTrial);
            if (type == LifecycleNotificationType.None)
            {
                _logger.Info($"Notification not available for time span [{timeLeftInTrial}]");
                return false;
            }

            // Convert trial interval to actual dates
            start = premiumTrialExpirationDate.AddDays(-interval.start);
            end = premiumTrialExpirationDate.AddDays(-interval.end);

            return true;
        }

        /// <summary>
        /// Only the window's start is converted, because the timer only needs to fire when the next
        /// window opens.
        /// </summary>
        private bool TryGetNextNotificationStartInterval(DateTime date, out DateTime start)
        {
            start = new DateTime();

            if (!TryGetTimeLeftInPremiumTrial(date, out var premiumTrialExpirationDate, out var timeLeftInTrial))
            {
                return false;
            }

            // Retrieve the next notification type and interval
            (var type, var interval) = GetNextNotificationIntervalData(timeLeftInTrial);
            if (type == LifecycleNotificationType.None)
            {
                _logger.Info($"Notification not available for time span [{timeLeftInTrial}]");
                return false;
            }

            // Convert trial interval to actual dates
            start = premiumTrialExpirationDate.AddDays(-interval.start);

            return true;
        }

        /// <summary>
        /// Telemetry key per type; None or any unlisted value yields an empty string.
        /// </summary>
        private string GetTelemetryStringFromType(LifecycleNotificationType type)
        {
            switch (type)
            {
                case LifecycleNotificationType.Day2:
                    return "day2TrialLifecycleMessage";
                case LifecycleNotificationType.Day3:
                    return "day3TrialLifecycleMessage";
                case LifecycleNotificationType.Day4:
                    return "day4TrialLifecycleMessage";
                case LifecycleNotificationType.Day5:
                    return "day5TrialLifecycleMessage";
                case LifecycleNotificationType.Day6:
                    return "day6TrialLifecycleMessage";
                case LifecycleNotificationType.Day8:
                    return "day8TrialLifecycleMessage";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Re-running LaunchNotifier on entering the premium state both emits for the current
        /// window and rearms _timer, for example when premium starts after the startup check saw
        /// another state.
        /// </summary>
        private void OnLicenseStateChanged(_LicenseStateEnum newState)
        {
            if (newState == _LicenseStateEnum.LICENSE_STATE_PREMIUM && !_licenseService.IsPlusTrial)
            {
                _logger.Info("Updating Trial Lifecycle Notification check due to license state change");
                LaunchNotifier();
            }
        }
    }
}
