/*
 * Records analytics events for tray notifications at three moments. Trigger Notification is
 * recorded when the notifications manager creates one, Show Notification when the tray service
 * reports one displayed, and Close Notification when it reports one closed. Displayed and closed
 * reports carry only an id, so the notification is first looked up in the notifications service.
 * Every path sends nothing when the mapped Content is empty.
 */
using PelvaZo.Extensions;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Notifications;
using PelvaZo.Tray.Interfaces;
using Microsoft.Extensions.Logging;
using System;

namespace PelvaZo.Tray.Services
{
    public class TrayNotificationTelemetryService : ITrayNotificationTelemetryService
    {

        private readonly ICustomTrayNotificationService _customTrayNotificationService;
        private readonly IAmplitudeService _amplitudeService;
        private readonly INotificationsService _notificationsService;
        private readonly ILogger _logger;

        public TrayNotificationTelemetryService(ICustomTrayNotificationService customTrayNotificationService, IAmplitudeService amplitudeService,
            INotificationsService notificationsService, ILoggerFactory loggerFactory, INotificationsManager notificationsManager, IWindowsNotificationsFilterService windowsNotificationsFilterService)
        {
            _customTrayNotificationService = customTrayNotificationService;
            _amplitudeService = amplitudeService;
            // Handlers are attached during construction, so telemetry starts as soon as the
            // service is created.
            _customTrayNotificationService.NotificationClosed += OnNotificationClosed;
            _customTrayNotificationService.NotificationDisplayed += OnNotificationDisplayed;
            _notificationsService = notificationsService;
            _logger = loggerFactory.CreateLogger<TrayNotificationTelemetryService>();
            // Only Create changes are observed. The selector passes each notification through
            // unchanged, and the Windows notifications filter decides which ones reach
            // OnNotificationTriggered.
            notificationsManager.Subscribe(ItemChangeType.Create, OnNotificationTriggered, notification => notification, windowsNotificationsFilterService.Filter);
        }

        private void OnNotificationTriggered(IRawNotification rawNotification)
        {
            // No lookup is needed here, because the manager hands over the notification itself.
            var telemtryProps = rawNotification.ToNotificationTelemetryEventProperties();

            if (string.IsNullOrEmpty(telemtryProps.Content))
            {
                return;
            }

            _amplitudeService.AddEvent("Trigger Notification", telemtryProps);
        }

        private void OnNotificationDisplayed(string id)
        {
            // Exceptions from the lookup or the mapping are logged instead of propagating into the
            // tray service's event raise.
            try
            {
                var rawNotification = _notificationsService.FindById(id);
                // An id with no stored notification is logged and no event is sent.
                if (rawNotification == null)
                {
                    _logger.Error("Notification not found in DB  ID:$" + id);
                    return;
                }

                var notificationTelemtryProps = rawNotification.ToNotificationTelemetryEventProperties();

                if (string.IsNullOrEmpty(notificationTelemtryProps.Content))
                {
                    return;
                }

                _amplitudeService.AddEvent("Show Notification", notificationTelemtryProps);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Exception thrown while trying to send telemetry for show notification: $" + e.Message);
            }

        }

        private void OnNotificationClosed(string id, string closeReason, string ctaName)
        {
            try
            {
                var rawNotification = _notificationsService.FindById(id);
                if (rawNotification == null)
                {
                    _logger.Error("Notification not found in DB  ID:$" + id);
                    return;
                }

                SendCloseNotificationTelemetry(rawNotification, closeReason, ctaName);

            }
            catch (Exception e)
            {
                _logger.Error(e, "Exception thrown while trying to send telemetry for show notification: $" + e.Message);
            }

        }

        /// <summary>
        /// The tray's close reason is stored as Source and the CTA name as CtaName. The Content
        /// check comes afterwards, so a notification with empty Content sends nothing whatever the
        /// close reason.
        /// </summary>
        private void SendCloseNotificationTelemetry(IRawNotification rawNotification, string source = null, string ctaName = null)
        {
            var eventProperties = rawNotification.ToNotificationTelemetryEventProperties();
            eventProperties.Source = source;
            eventProperties.CtaName = ctaName;

            if (string.IsNullOrEmpty(eventProperties.Content))
            {
                return;
            }

            _amplitudeService.AddEvent("Close Notification", eventProperties);
        }
    }

}
