/*
 * Builds a tray notification for a threat from a details object. The constructor picks the
 * notification type from stoppedOnly and copies the three detail fields onto the notification, so
 * it no longer depends on the details object afterwards. The attributes tie the public constructor
 * to an automation target and give each of its parameters a name and a value.
 */
using PelvaZo.Automation;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Services.Dto.Notifications
{
    public class ArwThreatNotification : RawNotification
    {
        /// <summary>
        /// Private, so ordinary callers must use the public constructor and supply details.
        /// </summary>
        private ArwThreatNotification()
        {
        }

        /// <summary>
        /// stoppedOnly marks a threat that was stopped but not quarantined (ArwStopped); a
        /// quarantined one is ArwBlocked.
        /// </summary>
        [AutomationNotificationTarget(NotificationAutomationTarget.ArwThreat)]
        [AutomationNotificationSetupParameter("rootTelemetry", "ARWBlockedNotification")]
        [AutomationNotificationSetupParameter("details", typeof(ARWThreatDetails))]
        [AutomationNotificationSetupParameter("stoppedOnly", false)]
        public ArwThreatNotification(string rootTelemetry, ARWThreatDetails details, bool stoppedOnly)
            : base(rootTelemetry, stoppedOnly ? NotificationType.ArwStopped : NotificationType.ArwBlocked)
        {
            // details is read without a check, so passing null throws a NullReferenceException.
            ThreatName = details.ThreatName;
            ObjectName = details.ObjectName;
            DetectionId = details.DetectionId;
        }

        public string ThreatName { get; set; }
        public string ObjectName { get; set; }
        public string DetectionId { get; set; }
    }
}
