/*
 * Builds the stored notification for disabled protection. It carries only the base fields, and its
 * type is always ProtectionDisabled, whatever rootTelemetry says.
 */
using PelvaZo.Automation;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Services.Dto.Notifications
{
    public class ProtectionDisabledNotification : RawNotification
    {
        [AutomationNotificationTarget(NotificationAutomationTarget.ProtectionDisabled)]
        [AutomationNotificationSetupParameter("rootTelemetry", "ProtectionDisabledNotification")]
        public ProtectionDisabledNotification(string rootTelemetry) : base(rootTelemetry, NotificationType.ProtectionDisabled)
        {
        }
    }
}
