/*
 * Adds reboot notifications to the notifications manager when the clean service reports that a
 * delete-on-reboot is required or that a client's clean state needs a reboot. The constructor
 * wires everything up. If startup is still running it defers the delete-on-reboot check to the
 * StartupComplete event; otherwise it checks at once. It also subscribes to CleanStateChanged.
 * ShowCriticalPrompt adds a reboot notification directly, with no checks.
 */
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Notifications;
using Microsoft.Extensions.Logging;

namespace PelvaZo.Models.NotificationModels
{
    public class ComputerRebootNotifier
    {
        private readonly ICleanService _cleanService;
        private readonly ILogger _logger;
        private readonly INotificationsManager _notificationsManager;
        /// <summary>
        /// Telemetry root shared by both kinds of reboot notification.
        /// </summary>
        private readonly string _rootTelemetry = "RebootRequiredNotification";
        
        public ComputerRebootNotifier(
            ICleanService cleanService,
            ILoggerFactory loggerFactory,
            INotificationsManager notificationsManager)
        {
            
            _cleanService = cleanService;
            _logger = loggerFactory.CreateLogger<ComputerRebootNotifier>();
            _notificationsManager = notificationsManager;

            RegisterForNotifications();
        }

        public void ShowCriticalPrompt()
        {
            // Same telemetry root as the delete-on-reboot notification, but built with the extra
            // true argument.
            _notificationsManager.Add(new RebootNotification(_rootTelemetry, true));
        }

        private void RegisterForNotifications()
        {
            // Checking directly before startup finishes would read IsStartupComplete as false and
            // show nothing, so the check waits for the event instead.
            if (!_cleanService.IsStartupComplete())
            {
                _cleanService.StartupComplete += CheckForDeleteOnRebootRequest;
            }
            else
            {
                CheckForDeleteOnRebootRequest();
            }
            _cleanService.CleanStateChanged += CleanStateRebootRequest;
        }

        private void CheckForDeleteOnRebootRequest()
        {
            // Startup state is read again because this method also runs as the StartupComplete
            // handler. Both conditions must hold before anything is shown.
            var isStartupComplete = _cleanService.IsStartupComplete();
            var isDORRequired = _cleanService.IsDORRequired();

            if (isStartupComplete && isDORRequired)
            {
                ShowDeleteOnRebootNotification();
            }
        }

        private void CleanStateRebootRequest(CleanStateChangeDetails details)
        {
            // The comparison relies on the enum's ordering: only client types at or above Random
            // that report the needs-reboot state trigger the notification.
            if (details.ClientType >= MB5ClientType.Random &&
                details.CleanState == Draberia.Protection.Interop._CleanState._CLEAN_STATE_NEEDSREBOOT)
            {
                ShowDeleteOnRebootNotification();
            }
        }

        private void ShowDeleteOnRebootNotification()
        {
            _logger.Info("Showing delete on reboot notification");
                        
            _notificationsManager.Add(new RebootNotification(_rootTelemetry));
        }
    }
}
