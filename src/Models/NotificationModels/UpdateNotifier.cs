/*
 * Shows an update notification at most once per day while an installer update is pending. A
 * 15-minute startup timer runs LaunchNotifier. It checks immediately, then replaces that timer
 * with an auto-reset daily timer that calls CheckForUpdate directly. The UpdateAvailable event is
 * a second path. Both paths end in ShowUpdateNotification, whose per-day lookup in the
 * notification manager keeps them from adding duplicates.
 */
using System;
using Draberia.Protection.Interop;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Notifications;
using Microsoft.Extensions.Logging;

namespace PelvaZo.Models.NotificationModels
{
    public class UpdateNotifier
    {
        private readonly IUpdateService _updateService;
        private readonly IPoliciesService _policiesService;
        private readonly INotificationsManager _notificationsManager;
        private readonly ILogger _logger;
        private readonly ITimerService _timerService;
        private IDisposable _timer;
        /// <summary>
        /// Telemetry name passed to every UpdateNotification.
        /// </summary>
        private readonly string _rootTelemetry = "UpdateNotification";

        public UpdateNotifier(ITelemetryService telemetryService,
            INotificationsManager notificationsManager, ILoggerFactory loggerFactory, IUpdateService updateService,
            IPoliciesService policiesService, ITimerService timerService)
        {
            _updateService = updateService;
            _policiesService = policiesService;
            _notificationsManager = notificationsManager;
            _logger = loggerFactory.CreateLogger<UpdateNotifier>();
            _timerService = timerService;
            _updateService.UpdateAvailable += OnUpdateAvailable;
            
            _timer = _timerService.CreateTimer(TimeSpan.FromMinutes(15), LaunchNotifier);
        }

        public void LaunchNotifier()
        {
            CheckForUpdate();
            
            // The startup timer is disposed before the daily one is stored; each later
            // LaunchNotifier call restarts the one-day period from that call.
            _timer?.Dispose();
            // The daily timer calls CheckForUpdate rather than LaunchNotifier, so the timer is not
            // recreated on every tick.
            _timer = _timerService.CreateAutoResetTimer(TimeSpan.FromDays(1), CheckForUpdate);
            
            _logger.Info("Next update notification scheduled in one day");
        }

        #region Properties

        /// <summary>
        /// Queried on each access rather than cached, so it reflects notifications added since the
        /// last check by either path.
        /// </summary>
        private bool UpdateNotificationFoundToday =>
            _notificationsManager.AnyNotificationsToday(NotificationType.NotificationModule);

        #endregion

        // Runs 15 mins after launch and once every one day there-after
        private void CheckForUpdate()
        {
            _logger.LogDebug("Update notification triggered by timer");
            // The timer path requires the full-updates policy; OnUpdateAvailable also accepts
            // AutoUpdateSdkCtlr instead.
            if (_policiesService.NotifyWhenFullUpdatesAvailable && _updateService.IsInstallerUpdatePending)
            {
                ShowUpdateNotification();
            }
        }

        private void ShowUpdateNotification()
        {
            // The notification only shows if it has not already been displayed today
            if (UpdateNotificationFoundToday)
            {
                _logger.Info("Update notification already displayed");
                return;
            }

            _logger.Info("Showing update notification");
            _notificationsManager.Add(new UpdateNotification(_rootTelemetry));
        }

        private void OnUpdateAvailable(_UpdatePackageType packageType, bool updateAvailable, string newVersion)
        {
            _logger.LogDebug("Update notification triggered by update service");
            var updatesAreEnabled = _updateService.AutoUpdateSdkCtlr || _policiesService.NotifyWhenFullUpdatesAvailable;
            // Only installer packages reported as available count. With the policy off but
            // AutoUpdateSdkCtlr on, an installer update still notifies here, though the timer path
            // would not.
            if (updateAvailable && packageType == _UpdatePackageType.UPDATE_PACKAGE_TYPE_INSTALLER && updatesAreEnabled)
            {
                ShowUpdateNotification();
            }
        }
    }
}
