/*
 * Builds the stored notification that reminds the user to scan. It carries only the base fields,
 * and its type is always ScanReminder.
 */
using PelvaZo.Automation;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Services.Dto.Notifications
{
    public class ScanReminderNotification : RawNotification
    {
        [AutomationNotificationTarget(NotificationAutomationTarget.ScanReminder)]
        [AutomationNotificationSetupParameter("rootTelemetry", "ScanReminderNotification")]
        public ScanReminderNotification(string rootTelemetry) : base(rootTelemetry, NotificationType.ScanReminder)
        {
        }
    }
}
