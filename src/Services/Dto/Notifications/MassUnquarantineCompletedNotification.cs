/*
 * Builds the stored notification for a finished mass unquarantine. It adds nothing to the base
 * fields, and its type is always MassUnquarantineCompleted, whatever rootTelemetry is passed.
 */
using PelvaZo.Automation;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Services.Dto.Notifications
{
    public class MassUnquarantineCompletedNotification : RawNotification
    {
        [AutomationNotificationTarget(NotificationAutomationTarget.MassUnquarantineCompleted)]
        [AutomationNotificationSetupParameter("rootTelemetry", "MassUnquarantineCompletedNotification")]
        public MassUnquarantineCompletedNotification(string rootTelemetry) : base(rootTelemetry, NotificationType.MassUnquarantineCompleted)
        {
        }
    }
}
