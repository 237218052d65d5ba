/*
 * Records a blocked threat as a stored notification. Its type comes from the threat name: PUP
 * gives PupBlocked, PUM gives PumBlocked, and anything else gives MalwareBlocked. It also keeps
 * whether the object was quarantined.
 */
using PelvaZo.Automation;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Services.Dto.Notifications
{
    public class RtpThreatNotification : RawNotification
    {
        /// <summary>
        /// Leaves ID, TimeStamp and every detail field unset.
        /// </summary>
        private RtpThreatNotification()
        {
        }

        /// <summary>
        /// quarantined is false for a threat blocked without quarantine (a script or command line).
        /// </summary>
        [AutomationNotificationTarget(NotificationAutomationTarget.RtpThreat)]
        [AutomationNotificationSetupParameter("rootTelemetry", "RTPBlockedNotification")]
        [AutomationNotificationSetupParameter("details", typeof(RTPThreatDetails))]
        [AutomationNotificationSetupParameter("quarantined", true)]
        public RtpThreatNotification(string rootTelemetry, RTPThreatDetails details, bool quarantined)
            : base(rootTelemetry, GetThreatNotificationType(details.ThreatName))
        {
            // details must not be null, because its ThreatName is already read in the base call.
            ThreatName = details.ThreatName;
            ObjectName = details.ObjectName;
            // Quarantined comes from its own parameter, not from details, so the same details can
            // describe either outcome. The setup value is true.
            Quarantined = quarantined;
        }

        public string ThreatName { get; set; }
        public string ObjectName { get; set; }
        public bool Quarantined { get; set; }
    }
}
