/*
 * Records a finished scan as a stored notification of type Scan. It holds three flags for what was
 * found and how it was handled, and the telemetry name is given separately.
 */
using PelvaZo.Automation;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Services.Dto.Notifications
{
    public class ScanNotification : RawNotification
    {
        [AutomationNotificationTarget(NotificationAutomationTarget.Scan)]
        [AutomationNotificationSetupParameter("rootTelemetry", "ScanCompleteNotification")]
        [AutomationNotificationSetupParameter("hasDetections", false)]
        [AutomationNotificationSetupParameter("autoClean", false)]
        [AutomationNotificationSetupParameter("pupOrPumOnly", false)]
        public ScanNotification(string rootTelemetry, bool hasDetections, bool autoClean, bool pupOrPumOnly) : base(rootTelemetry, NotificationType.Scan)
        {
            // The three flags are stored as given, with no check between them; pupOrPumOnly can be
            // true while hasDetections is false. The setup attributes default all three to false.
            HasDetections = hasDetections;
            AutoClean = autoClean;
            PupOrPumOnly = pupOrPumOnly;
        }

        public bool HasDetections { get; set; }
        public bool AutoClean { get; set; }
        public bool PupOrPumOnly { get; set; }
    }
}
