/*
 * Builds the stored notification for scanning new downloads. It carries only the base fields, and
 * its type is always ScanNewDownloads, whatever rootTelemetry is passed.
 */
using PelvaZo.Automation;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Services.Dto.Notifications
{
    public class ScanNewDownloadsNotification : RawNotification
    {
        [AutomationNotificationTarget(NotificationAutomationTarget.ScanNewDownloads)]
        [AutomationNotificationSetupParameter("rootTelemetry", "ScanNewDownloadsNotification")]
        public ScanNewDownloadsNotification(string rootTelemetry) : base(rootTelemetry, NotificationType.ScanNewDownloads)
        {
        }
    }
}
