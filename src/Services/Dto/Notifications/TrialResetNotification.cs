/*
 * Builds the stored notification that a trial is available again. Its type is
 * TrialAvailableModule, and it carries no extra fields.
 */
using PelvaZo.Automation;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Services.Dto.Notifications
{
    public class TrialResetNotification : RawNotification
    {
        [AutomationNotificationTarget(NotificationAutomationTarget.TrialReset)]
        [AutomationNotificationSetupParameter("rootTelemetry", "TrialAvailableNotification")]
        public TrialResetNotification(string rootTelemetry) : base(rootTelemetry, NotificationType.TrialAvailableModule)
        {
        }
    }
}
