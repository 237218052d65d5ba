/*
 * Produces two kinds of license reminders. Trial reminders track the premium trial expiration
 * date. License reminders fire inside fixed windows around the premium expiration date. The
 * constructor reads a startup delay from settings (15 seconds by default) and starts one timer per
 * launcher. Each launcher run emits a notification if its conditions hold, then disposes its timer
 * and creates the next one. Premium state changes rerun the matching launcher. Before adding
 * anything, the notifications manager is asked whether a matching notification already exists
 * today or inside the current window, which keeps reminders from repeating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Iris;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Notifications;
using Microsoft.Extensions.Logging;
using Draberia.Protection.Interop;

namespace PelvaZo.Models.NotificationModels
{
    public class LicenseNotifier
    {
        private readonly ILicenseService _licenseService;
        private readonly INotificationsManager _notificationsManager;
        private readonly ILogger<LicenseNotifier> _logger;
        private readonly ITimerService _timerService;

        private readonly ICustomizationService _customizationService;
        private readonly IDateTimeService _dateTimeService;

        /// <summary>
        /// Trial reminders fire while more than 1 and at most 5 days remain, and again once an hour
        /// or less remains.
        /// </summary>
        private const int MAX_DAYS_TRIAL = 5;
        private const int LAST_DAY_TRIAL = 1;

        /// <summary>
        /// Handles to the pending checks. Each reschedule disposes the old handle before replacing
        /// it.
        /// </summary>
        private IDisposable _trialTimer;
        private IDisposable _licenseTimer;

        private const int DEFAULT_STARTUP_DELAY = 15; //seconds

        /// <summary>
        /// Windows are measured as time remaining before expiration, ordered from farthest to past
        /// expiry, with start &gt;= end; negative values fall after expiration. There are gaps
        /// between windows: 21.5 days remaining matches no window. Zero lies in both (7,0) and
        /// (0,-7), and the first match wins.
        /// </summary>
        private readonly IReadOnlyList<(TimeSpan start, TimeSpan end)> _licenseIntervals = new List<(TimeSpan start, TimeSpan end)>
        {
            (TimeSpan.FromDays(30), TimeSpan.FromDays(22)),
            (TimeSpan.FromDays(21), TimeSpan.FromDays(15)),
            (TimeSpan.FromDays(14), TimeSpan.FromDays(8)),
            (TimeSpan.FromDays(7), TimeSpan.FromDays(0)),   // 1 week - 0 days
            (TimeSpan.FromDays(0), TimeSpan.FromDays(-7)),  // 0-7 days after expiration
            (TimeSpan.FromDays(-8), TimeSpan.FromDays(-15)) // 8-15 days after expiration
        };

        private readonly string _rootTrialTelemetry = "LicenseTrialNotification";
        private readonly string _rootLicenseTelemetry = "LicenseNotification";

        public LicenseNotifier(
            ILicenseService licenseService,
            INotificationsManager notificationsManager,
            ILoggerFactory loggerFactory,
            ITimerService timerService,
            IMBSettings mbSettings,
            ICustomizationService customizationService,
            IDateTimeService dateTimeService)
        {
            _licenseService = licenseService;
            _notificationsManager = notificationsManager;
            _timerService = timerService;

            _logger = loggerFactory.CreateLogger<LicenseNotifier>();

            _customizationService = customizationService;
            _dateTimeService = dateTimeService;

            // The configured delay is used for the first run of both launchers.
            var startupDelay = mbSettings.GetModel<NotificationsSettings>().GetStartupDelayOrDefault(DEFAULT_STARTUP_DELAY);

            _trialTimer = _timerService.CreateTimer(startupDelay, LaunchTrialNotifier, null, null, nameof(LaunchTrialNotifier));
            _licenseTimer = _timerService.CreateTimer(startupDelay, LaunchLicenseNotifier, null, null, nameof(LaunchLicenseNotifier));

            _licenseService.LicenseStatePremiumChanged += LicenseService_LicenseStatePremiumChanged;
        }

        public void LaunchTrialNotifier()
        {
            // Rescheduling happens only on this branch, so when IsPlusTrial is true no further
            // trial check is queued from here.
            if (!_licenseService.IsPlusTrial)
            {
                EmitTrialNotification();
                UpdateTrialTimerCheck();
            }
        }

        public void LaunchLicenseNotifier()
        {
            // Each early return in this method also skips UpdateLicenseTimerCheck, so no further
            // license check is queued by this run.
            if (_licenseService.EntitlementAutoRenew)
            {
                _logger.Info("Entitlement auto renew enabled. Skip showing license notification");
                return;
            }

            var licenseNotifierPossible = _licenseService.LicenseStatePremium is
                _LicenseStateEnum.LicenseStatePremium or
                _LicenseStateEnum.LicenseStateExpired;

            if (!licenseNotifierPossible)
            {
                _logger.Info($"License is in state [{_licenseService.LicenseStatePremium}]. Skip showing license notification");
                return;
            }

            if (!_licenseService.PremiumExpirationDate.HasValue)
            {
                _logger.Warning("PremiumExpirationDate is null. Skip showing license notification");
                return;
            }

            var premiumExpirationDate = _licenseService.PremiumExpirationDate.Value;
            var utcNow = _dateTimeService.UtcNow;
            // The result is negative once expiration has passed, which selects the post-expiry
            // windows.
            var timeRemaining = premiumExpirationDate - utcNow;

            EmitLicenseNotification(premiumExpirationDate, timeRemaining);
            UpdateLicenseTimerCheck(premiumExpirationDate, timeRemaining);
        }

        /// <summary>
        /// Used both to skip emitting and to push the next trial check to midnight.
        /// </summary>
        private bool LicenseTrialNotificationFoundToday => _notificationsManager.AnyNotificationsToday(NotificationType.LicenseTrialNotificationExperiment);
        private void EmitTrialNotification()
        {
            var isFree =
                _licenseService.LicenseStatePremium == _LicenseStateEnum.LicenseStateFree &&
                _licenseService.LicenseStatePrivacy == _LicenseStateEnum.LicenseStateFree;

            // Emission requires a premium state of PremiumTrial or Free plus a trial expiration
            // date. It is skipped if a trial notification already exists today, or if both the
            // premium and privacy states are Free.
            if (!(_licenseService.LicenseStatePremium is _LicenseStateEnum.LicenseStatePremiumTrial or _LicenseStateEnum.LicenseStateFree &&
                _licenseService.PremiumTrialExpirationDate.HasValue) ||
                LicenseTrialNotificationFoundToday ||
                isFree)
            {
                // No need to emit notification if today a trial notification was already found
                return;
            }

            var isTrialActive = _licenseService.LicenseStatePremium == _LicenseStateEnum.LicenseStatePremiumTrial;
            // This flag is set when the premium state is LicenseStateFree.
            var isPremiumActive = _licenseService.LicenseStatePremium == _LicenseStateEnum.LicenseStateFree;
            var customization = _customizationService.GetCustomizations(CustomizableModule.Notifications);
            var trialControl = customization.Contains(CustomizationType.TrialExpireTelemetryOff);
            var premiumControl = customization.Contains(CustomizationType.PremiumExpireTelemetryOff);
            // Customization flags can turn off the notice for either state.
            if ((isTrialActive && trialControl) || (isPremiumActive && premiumControl))
            {
                _logger.Info("Trial Notification suppressed via client flag");
                return;
            }

            // Both sides are local time, so the difference does not depend on the time zone.
            var timeRemaining = _licenseService.PremiumTrialExpirationDate.Value.ToLocalTime() - DateTime.Now;

            // Worked example: 3.2 days left emits. Exactly 1 day (24 hours) does not. 30 minutes
            // left emits. Any time after expiry has negative hours, so it also passes the hour
            // test.
            if ((timeRemaining.TotalDays <= MAX_DAYS_TRIAL && timeRemaining.TotalDays > LAST_DAY_TRIAL) ||
                (timeRemaining.TotalHours <= 1))
            {
                // Control telemetry marks the notification with the experiment's control variant.
                bool hasControlTelemetry = (isTrialActive && customization.Contains(CustomizationType.TrialExpireTelemetryControl)) ||
                                           (isPremiumActive && customization.Contains(CustomizationType.PremiumExpireTelemetryControl));
                var notification = Create(timeRemaining, hasControlTelemetry);

                _notificationsManager.Add(notification);
            }
        }

        private LicenseExpiredNotification Create(TimeSpan timeRemaining, bool hasControlTelemetry)
        {
            // Variant and ExperimentId stay empty unless control telemetry applies.
            return new LicenseExpiredNotification(_rootTrialTelemetry, timeRemaining, showUserDirect: true)
            {
                Variant = hasControlTelemetry ? ClientFlagStrings.ControlVariantTelemetryString : string.Empty,
                ExperimentId = hasControlTelemetry ? ClientFlagStrings.TurnOffTrialNotificationExperimentName : string.Empty
            };
        }

        private void EmitLicenseNotification(DateTime premiumExpirationDate, TimeSpan timeRemaining)
        {
            if (!TryGetLicenseNotificationInterval(timeRemaining, out var start, out var end))
            {
                _logger.Info($"Notification not available for time span [{timeRemaining}]. Skip showing license notification");
                return;
            }

            // Converts the window to absolute times. With 10 days remaining, the window is (14,8),
            // so the searched range runs from expiration minus 14 days to expiration minus 8 days.
            var intervalStart = premiumExpirationDate.Add(-start);
            var intervalEnd = premiumExpirationDate.Add(-end);

            // One notification per window: any earlier one in the range blocks another.
            if (_notificationsManager.AnyNotificationsInRange(
                    NotificationType.LicenseNotification_Experiment, intervalStart, intervalEnd))
            {
                _logger.Info($"Notification already triggered of interval [{intervalStart} - {intervalEnd}]. Skip showing license notification");
                return;
            }

            var notification = new LicenseExpiredNotification(_rootLicenseTelemetry, timeRemaining, showUserDirect: false);
            _notificationsManager.Add(notification);
        }

        /// <summary>
        /// Linear scan in list order. The first window containing the value wins. With no match,
        /// both outputs stay zero and the result is false.
        /// </summary>
        private bool TryGetLicenseNotificationInterval(TimeSpan timeRemaining, out TimeSpan start, out TimeSpan end)
        {
            start = TimeSpan.Zero;
            end = TimeSpan.Zero;

            foreach (var interval in _licenseIntervals)
            {
                if (interval.start >= timeRemaining && timeRemaining >= interval.end)
                {
                    start = interval.start;
                    end = interval.end;

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The default is the next local midnight. During an active trial with no notice yet today
        /// and between 1 hour and 1 day left, the check runs 1 hour before expiry so the last-hour
        /// notice can fire. With 10 hours left, the next check is in 9 hours.
        /// </summary>
        private TimeSpan GetTrialNextTimeCheck()
        {
            var dateTimeNow = DateTime.Now;

            var tomorrow = dateTimeNow.AddDays(1);
            var timeToMidnight = tomorrow.Date - DateTime.Now;

            if (_licenseService.LicenseStatePremium != _LicenseStateEnum.LicenseStatePremiumTrial ||
                _licenseService.PremiumTrialExpirationDate is null ||
                LicenseTrialNotificationFoundToday)
            {
                return timeToMidnight;
            }

            var timeRemaining = _licenseService.PremiumTrialExpirationDate.Value.ToLocalTime() - DateTime.Now;

            return timeRemaining.TotalDays <= 1 && timeRemaining.TotalHours > 1 ? timeRemaining - TimeSpan.FromHours(1) : timeToMidnight;
        }
        /// <summary>
        /// Returns the window start at which the next check should run. With 10 days left, windows
        /// 0 and 1 do not match, window 2 (14,8) contains it, and the result is the next start, 7
        /// days. The loop stops one short of the last window, so values inside or past (-8,-15)
        /// yield false.
        /// </summary>
        private bool TryGetLicenseNextTimeCheck(TimeSpan timeRemaining, out TimeSpan interval)
        {
            interval = TimeSpan.Zero;

            for (int i = 0; i < _licenseIntervals.Count - 1; i++)
            {
                var range = _licenseIntervals.ElementAt(i);
                var start = range.start;
                var end = range.end;

                var nextRange = _licenseIntervals.ElementAt(i + 1);
                var nextStart = nextRange.start;

                // In practice this only matches at the first window, above 30 days. A gap before
                // any later window is caught by the third test of the previous iteration.
                if (timeRemaining > start)
                {
                    interval = start;
                    return true;
                }
                if (start >= timeRemaining && timeRemaining >= end)
                {
                    interval = nextStart;
                    return true;
                }
                // Inside a gap, for example 21.5 days, the check moves to the following window's
                // start of 21 days.
                if (end > timeRemaining && timeRemaining > nextStart)
                {
                    interval = nextStart;
                    return true;
                }
            }
            return false;
        }

        private void UpdateTrialTimerCheck()
        {
            var nextCheck = GetTrialNextTimeCheck();

            _trialTimer?.Dispose();
            // This overload is called without the name argument used at construction.
            _trialTimer = _timerService.CreateTimer(nextCheck, LaunchTrialNotifier);

            _logger.Info($"Next trial notification check scheduled in [{nextCheck}]");
        }

        private void UpdateLicenseTimerCheck(DateTime premiumExpirationDate, TimeSpan timeRemaining)
        {
            // The timer is disposed before the range test, so when no window is left the license
            // timer stays stopped.
            _licenseTimer?.Dispose();

            if (!TryGetLicenseNextTimeCheck(timeRemaining, out var intervalStart))
            {
                _logger.Info($"No need for License timer anymore. Interval [{intervalStart}] out of range");
                return;
            }

            // Timer periods above int.MaxValue milliseconds (about 24.8 days) are avoided. With 28
            // days left, the check reruns daily instead of waiting for the 21-day mark.
            var nextCheck = TimeSpan.FromDays(1); // Default one day, in case the [intervalStart] is too far in the future and above the int range

            if (timeRemaining.TotalMilliseconds <= int.MaxValue)
            {
                // This equals the absolute value of timeRemaining minus the window start. With 3
                // days past expiry, the next start is -8 days, which gives 5 days.
                nextCheck = (premiumExpirationDate.Add(-intervalStart) - _dateTimeService.UtcNow).Duration(); // To get the absolute value
            }

            _licenseTimer = _timerService.CreateTimer(nextCheck, LaunchLicenseNotifier, null, null, nameof(LaunchLicenseNotifier));

            _logger.Info($"Next license notification check scheduled in [{nextCheck}]");
        }

        private void LicenseService_LicenseStatePremiumChanged(_LicenseStateEnum newState)
        {
            // Trial states rerun the trial check and premium or expired states rerun the license
            // check; other states are ignored.
            switch (newState)
            {
                case _LicenseStateEnum.LicenseStateFree:
                case _LicenseStateEnum.LicenseStatePremiumTrial:
                    _logger.Info("Updating trial check in license state change");
                    LaunchTrialNotifier();
                    break;

                case _LicenseStateEnum.LicenseStatePremium:
                case _LicenseStateEnum.LicenseStateExpired:
                    _logger.Info("Updating license check in license state change");
                    LaunchLicenseNotifier();
                    break;
            };
        }
    }
}
