/*
 * Turns a detection that waits for the user's choice into a stored notification. The type comes
 * from the threat name's PUP or PUM prefix, otherwise MalwareBlocked, and MessageId is copied so
 * the choice can be matched back to the prompt.
 */
using PelvaZo.Automation;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Services.Dto.Notifications
{
    public class RtpActionPromptedNotification : RawNotification
    {
        /// <summary>
        /// Leaves ID, TimeStamp and the copied fields unset.
        /// </summary>
        private RtpActionPromptedNotification()
        {
        }

        /// <summary>
        /// details must not be null, because the base call reads it first.
        /// </summary>
        [AutomationNotificationTarget(NotificationAutomationTarget.RtpActionPrompted)]

        [AutomationNotificationSetupParameter("rootTelemetry", "GeneralBlockNotification")]

        [AutomationNotificationSetupParameter("details", typeof(RTPActionPromptedDetails))]

        public RtpActionPromptedNotification(string rootTelemetry, RTPActionPromptedDetails details)
            : base(rootTelemetry, GetThreatNotificationType(details.ThreatName))
        {
            MessageId = details.MessageId;
            ThreatName = details.ThreatName;
            ObjectName = details.ObjectName;
        }

        public int MessageId { get; set; }
        public string ThreatName { get; set; }
        public string ObjectName { get; set; }
    }
}
