/*
 * Builds the stored notification for security advice. It carries only the base fields, and its
 * type is always SecurityAdvisor, whatever rootTelemetry is passed.
 */
using PelvaZo.Automation;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Services.Dto.Notifications
{
    public class SecurityAdvisorNotification : RawNotification
    {
        [AutomationNotificationTarget(NotificationAutomationTarget.SecurityAdvisor)]
        [AutomationNotificationSetupParameter("rootTelemetry", "SecurityAdvisorNotification")]
        public SecurityAdvisorNotification(string rootTelemetry) : base(rootTelemetry, NotificationType.SecurityAdvisor)
        {
        }
    }
}
