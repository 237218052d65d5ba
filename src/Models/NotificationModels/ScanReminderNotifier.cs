/*
 * Schedules and shows a reminder to run a scan once a stored reminder time has passed. The next
 * reminder time lives in ScanSettings and is set after each completed or stopped scan to the last
 * scan time plus the configured interval. LaunchNotifier compares that time with the current UTC
 * time. If the time is still ahead, it arms a single timer that calls it back. If the time has
 * passed, the reminder is shown, unless the main window is open, in which case it is pushed back a
 * day. LaunchNotifier also runs one minute after construction and whenever ScanReminderEvent is
 * published.
 */
using Draberia.UI.TrayNotification;
using Microsoft.Extensions.Logging;
using PelvaZo.Core.Events;
using PelvaZo.Events;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Notifications;
using Prism.Events;
using System;
using System.Windows;

namespace PelvaZo.Models.NotificationModels
{
    public class ScanReminderNotifier 
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly INotificationsManager _notificationsManager;
        private readonly IMBSettings _mbSettings;
        private readonly ILogger _logger;
        private readonly IScanService _scanService;
        private readonly IScannerController _scannerController;
        private readonly ITimerService _timerService;

        private bool _isMainWindowOpen = false;
        private readonly string _rootTelemetry = "ScanReminderNotification";
        /// <summary>
        /// Holds the current pending callback; each reschedule disposes the previous timer before
        /// creating a new one, so only one callback is pending.
        /// </summary>
        private IDisposable _timer;

        public ScanReminderNotifier(
            IEventAggregator eventAggregator,
            INotificationsManager notificationsManager,
            IMBSettings mbSettings,
            ILoggerFactory loggerFactory,
            IScannerController scannerController,
            IScanService scanService,
            ITimerService timerService)
        {
            _eventAggregator = eventAggregator;
            _notificationsManager = notificationsManager;
            _mbSettings = mbSettings;
            _logger = loggerFactory.CreateLogger<ScanReminderNotifier>();
            _scanService = scanService;
            _scannerController = scannerController;
            _timerService = timerService;

            _eventAggregator.GetEvent<MainWindowOpened>().Subscribe(() => _isMainWindowOpen = true);
            _eventAggregator.GetEvent<MainWindowClosed>().Subscribe(() => _isMainWindowOpen = false);

            _scanService.ScanStateChanged += (scanState) => ScanStateChanged(scanState);
            _eventAggregator.GetEvent<ScanReminderEvent>().Subscribe(() => LaunchNotifier());

            // Creating the settings model here lets LaunchNotifier read ScanSettings without a
            // null check.
            if (_mbSettings.GetModel<ScanSettings>() == null)
            {
                // Ensure our default settings is initliazed
                _mbSettings.AddOrUpdate<ScanSettings>((_) => { });
            }
            
            // Still want to launch at this time to see if there is a reminder waiting for
            // the user, or to schedule one if necessary. 
            _timer = _timerService.CreateTimer(TimeSpan.FromMinutes(1),
                                               () => LaunchNotifier(),
                                               onException: null,
                                               onCanceled: null,
                                               name: null);
        }

        public void LaunchNotifier()
        {
            var settings = _mbSettings.GetModel<ScanSettings>();

            // With the reminder setting off, nothing is shown and no timer is armed.
            if (settings.ScanReminder)
            {
                var nextScanReminderTime = settings.NextScanReminderTimeUtc;
                var now = DateTime.UtcNow;

                if (now > nextScanReminderTime)
                {
                    if (_isMainWindowOpen)
                    {
                        // The user is already in the app, postpone the reminder by a day
                        _mbSettings.AddOrUpdate<ScanSettings>(s => s.NextScanReminderTimeUtc = DateTime.UtcNow.AddDays(1));
                        // After the time is moved a day ahead, this recursive call takes the else
                        // branch and arms a timer for about 24 hours.
                        LaunchNotifier();
                        return;
                    }

                    ShowScanReminderNotification();
                }
                else
                {
                    // Clamping to int.MaxValue milliseconds caps a single wait at about 24.8 days;
                    // when that timer fires, LaunchNotifier works out the remaining time and waits
                    // again. Example: a reminder 30 days away waits 24.8 days, then about 5.2
                    // more.
                    double nextScanReminderTimer = (nextScanReminderTime - now).TotalMilliseconds;
                    if (nextScanReminderTimer > int.MaxValue)
                    {
                        // The number can be to big 
                        // Dispose of timer and create a new one    
                        nextScanReminderTimer = int.MaxValue;
                    }
                    _timer?.Dispose();
                    _timer = _timerService.CreateTimer(TimeSpan.FromMilliseconds(nextScanReminderTimer),
                                                       () => LaunchNotifier(),
                                                       onException: null,
                                                       onCanceled: null,
                                                       name: null);

                    _logger.Info($"Next scan reminder notification scheduled in [{nextScanReminderTimer}]");
                }
            }
        }

        private void ShowScanReminderNotification()
        {
            _logger.Info($"Showing scan reminder notification");
            var notification = new ScanReminderNotification(_rootTelemetry);
            _notificationsManager.Add(notification);
        }

        private void ScanStateChanged(ScanState scanState)
        {
            if (scanState == ScanState.Stopped ||
                scanState == ScanState.Complete)
            {
                // When no last scan time is available, the current time is used, so the reminder
                // falls a full interval after this scan ended. Example: a last scan at 09:00 UTC
                // with an interval of 7 gives a reminder at 09:00 seven days later.
                var lastScanTime = _scannerController.GetLastScanTimeUtc() ?? DateTime.UtcNow;
                    _mbSettings.AddOrUpdate<ScanSettings>(settings =>
                    {
                        settings.NextScanReminderTimeUtc = lastScanTime.AddDays(settings.ScanReminderInterval);
                    });

                // Running the notifier after the update replaces any pending timer with one for
                // the new reminder time.
                LaunchNotifier();
            }
        }
    }
}
