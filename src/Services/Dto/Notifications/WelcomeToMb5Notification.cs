using PelvaZo.Automation;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Services.Dto.Notifications
{
    public class WelcomeToMb5Notification : RawNotification
    {
        /// <summary>
        /// No payload; it has its own notification type, WelcomeToMb5Notification.
        /// </summary>
        [AutomationNotificationTarget(NotificationAutomationTarget.WelcomeToMb5)]
        [AutomationNotificationSetupParameter("rootTelemetry", "welcomeToMB5Notification")]
        public WelcomeToMb5Notification(string rootTelemetry) : base(rootTelemetry, NotificationType.WelcomeToMb5Notification)
        {
        }
    }
}
