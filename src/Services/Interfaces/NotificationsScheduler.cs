using Microsoft.Extensions.Logging;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Tray.Interfaces;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>
    /// Shows queued notifications in the tray one at a time: each is built by the tray notification
    /// factory when its turn comes, and the next waits until the tray reports the current one closed.
    /// </summary>
    public class NotificationsScheduler : INotificationsScheduler
    {
        private readonly ICustomTrayNotificationsFactory _factory;
        private readonly ICustomTrayNotificationService _trayNotificationService;
        private readonly ILogger _logger;
        private readonly Queue<IRawNotification> _queue = new();
        private bool _showing;

        public NotificationsScheduler(ICustomTrayNotificationsFactory factory, ICustomTrayNotificationService trayNotificationService, ILoggerFactory loggerFactory)
        {
            _factory = factory;
            _trayNotificationService = trayNotificationService;
            _logger = loggerFactory.CreateLogger<NotificationsScheduler>();
            _trayNotificationService.NotificationClosed += (_, _, _) =>
            {
                lock (_queue)
                {
                    _showing = false;
                }

                ShowNext();
            };
        }

        public void Add(IRawNotification notification)
        {
            lock (_queue)
            {
                _queue.Enqueue(notification);
            }

            ShowNext();
        }

        private void ShowNext()
        {
            while (true)
            {
                ITrayNotificationParameters parameters;
                lock (_queue)
                {
                    if (_showing || _queue.Count == 0)
                    {
                        return;
                    }

                    // Types the factory does not know come back without a view and are skipped.
                    parameters = _factory.Create(_queue.Dequeue());
                    _showing = !string.IsNullOrEmpty(parameters?.ViewName);
                }

                if (!_showing)
                {
                    continue;
                }

                try
                {
                    _trayNotificationService.Show(parameters);
                    return;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "The tray notification {View} could not be shown", parameters.ViewName);
                    lock (_queue)
                    {
                        _showing = false;
                    }
                }
            }
        }
    }
}
