/*
 * Builds the stored update notification. Its type is NotificationModule, not an update-specific
 * value, and it carries no extra fields.
 */
using PelvaZo.Automation;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Services.Dto.Notifications
{
    public class UpdateNotification : RawNotification
    {
        [AutomationNotificationTarget(NotificationAutomationTarget.Update)]
        [AutomationNotificationSetupParameter("rootTelemetry", "UpdateNotification")]
        public UpdateNotification(string rootTelemetry) : base(rootTelemetry, NotificationType.NotificationModule)
        {
        }
    }
}
