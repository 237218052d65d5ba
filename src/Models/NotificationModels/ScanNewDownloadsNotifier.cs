/*
 * Periodically shows a prompt to scan new downloads when the Downloads folder holds files created
 * within the configured interval. The constructor schedules a first run after five minutes, and
 * each LaunchNotifier run schedules the next one from the enabled flag, interval and next display
 * time kept by the notifications settings service. A settings-changed event replaces both the
 * stored settings and the timer, and a premium license change flips the enabled flag. An enabled
 * settings override whose value is not Enabled blocks the notification whatever the user settings
 * say.
 */
using System.IO;
using PelvaZo.Core.Interfaces;
using PelvaZo.Events;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Notifications;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Draberia.Protection.Interop;

namespace PelvaZo.Models.NotificationModels;

public class ScanNewDownloadsNotifier
{
    private readonly ILogger<ScanNewDownloadsNotifier> _logger;
    private readonly IOSFacilities _osFacilities;
    private readonly INotificationsManager _notificationsManager;
    private readonly ITimerService _timerService;
    private readonly ISettingsOverrideService _settingsOverrideService;
    private readonly INotificationsSettingsService _notificationsSettingsService;
    /// <summary>
    /// Holds the latest scheduled run; UpdateNotificationSettings disposes it before scheduling a
    /// new one.
    /// </summary>
    private IDisposable? _timer;

    public ScanNewDownloadsNotifier(ILoggerFactory loggerFactory, IEventAggregator eventAggregator, IOSFacilities osFacilities,
                INotificationsManager notificationsManager, ITimerService timerService, ISettingsOverrideService settingsOverrideService,
                INotificationsSettingsService notificationsSettingsService, ILicenseService licenseService)
    {
        _logger = loggerFactory.CreateLogger<ScanNewDownloadsNotifier>();
        _osFacilities = osFacilities;
        _notificationsManager = notificationsManager;
        _timerService = timerService;
        _settingsOverrideService = settingsOverrideService;
        _notificationsSettingsService = notificationsSettingsService;

        eventAggregator
            .GetEvent<ScanNewDownloadsSettingsChangedEvent>()
            .Subscribe(payload => UpdateNotificationSettings(payload.Item1, payload.Item2, payload.Item3));

        // On any premium-state change, Enabled is set to the opposite of HasPremiumFeatures, so
        // users with premium features have this notification turned off.
        licenseService
            .LicenseStatePremiumChanged += (_) => _notificationsSettingsService
            .AddOrUpdate(NotificationType.ScanNewDownloads, settings =>
            {
                settings.Enabled = !licenseService.HasPremiumFeatures;

                return settings;
            });

        _timer = _timerService.CreateTimer(TimeSpan.FromMinutes(5),
            LaunchNotifier,
            ex => _logger.Error(ex, "An exception occurred when trying to show a notification"));
    }

    public void LaunchNotifier()
    {
        var notificationSettings = _notificationsSettingsService.GetSettings(NotificationType.ScanNewDownloads);
        var canShow = CanShowNotification(notificationSettings);

        if (canShow)
        {
            _notificationsManager.Add(new ScanNewDownloadsNotification("ScanNewDownloadsNotification"));
        }

        // Starts as the time remaining until the next display, and is negative once that time has
        // passed.
        var currentInterval = notificationSettings.NextDisplayTime - DateTime.UtcNow;
        var interval = currentInterval;

        // If no notification is due yet, the next run waits only for the remaining time. If one
        // was shown, or the due time passed without new files, NextDisplayTime moves a full
        // Interval ahead and the update callback replaces interval with the stored Interval. With
        // a 7-day interval and a due time 3 hours ago but no new files, the next run is 7 days
        // away.
        if (canShow || currentInterval < TimeSpan.Zero)
        {
            _notificationsSettingsService.AddOrUpdate(NotificationType.ScanNewDownloads, notificationSettings =>
            {
                interval = notificationSettings.Interval;
                notificationSettings.NextDisplayTime = DateTime.UtcNow.Add(notificationSettings.Interval);

                return notificationSettings;
            });
        }

        _timer = _timerService.CreateTimer(interval,
            LaunchNotifier,
            ex => _logger.Error(ex, "An exception occurred when trying to show a notification"));
    }

    /// <summary>
    /// Checks run from cheapest to costliest: first the override, then the enabled flag and due
    /// time, and only then the scan of the Downloads folder.
    /// </summary>
    private bool CanShowNotification(NotificationSettings notificationSettings)
    {
        var overrideEntry = _settingsOverrideService.GetScanNewDownloads();

        if (overrideEntry.Enabled && overrideEntry.Value != FeatureStatus.Enabled)
        {
            return false;
        }

        if (!notificationSettings.Enabled || notificationSettings.NextDisplayTime > DateTime.UtcNow)
        {
            return false;
        }

        // The threshold is one interval back from now. With a 7-day interval, any file created in
        // the last 7 days makes the notification show.
        return CheckForFilesNewerThanThreshold(_osFacilities.GetDownloadsFolderLocation(), DateTime.UtcNow.Add(-notificationSettings.Interval));
    }

    private void UpdateNotificationSettings(bool enabled, TimeSpan interval, bool persist)
    {
        _timer?.Dispose();

        _notificationsSettingsService.AddOrUpdate(NotificationType.ScanNewDownloads, settings =>
        {
            settings.Enabled = enabled;
            // When persist is false, the stored Interval is kept, but the new due time and the
            // timer below still use the interval passed in.
            settings.Interval = persist ? interval : settings.Interval;
            settings.NextDisplayTime = enabled ? DateTime.UtcNow.Add(interval) : settings.NextDisplayTime;

            return settings;
        });

        if (!enabled)
        {
            return;
        }

        _timer = _timerService.CreateTimer(interval, LaunchNotifier);
    }

    private bool CheckForFilesNewerThanThreshold(string directory, DateTime threshold)
    {
        // AttributesToSkip = 0 replaces the default that skips hidden and system files, so those
        // files count as new downloads as well.
        try
        {
            // Subfolders that cannot be read are skipped, so the rest is still walked.
            var filePaths = Directory.EnumerateFiles(directory, "*", new EnumerationOptions { RecurseSubdirectories = true, AttributesToSkip = 0 });

            foreach (var filePath in filePaths)
            {
                try
                {
                    // Uses creation time, not last-write time. The first file past the threshold
                    // returns at once, which ends the lazy enumeration early.
                    var fileTime = File.GetCreationTimeUtc(filePath);

                    if (fileTime > threshold)
                    {
                        return true;
                    }
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    // A file that cannot be read is logged and skipped, and the walk goes on to
                    // the next file.
                    _logger.Warning(ex, $"Failed to get creation time for file [{filePath}]");
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Security.SecurityException)
        {
            // If the folder itself cannot be enumerated, the error is logged and the method falls
            // through to false, so no notification is shown.
            _logger.Error(ex, $"Failed to enumerate content for directory [{directory}]");
        }

        return false;
    }
}
