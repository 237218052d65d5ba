/*
 * Turns a web threat that waits for the user's choice into a stored notification. The type comes
 * from the threat name: a name starting with PUP gives PupBlocked, one starting with PUM gives
 * PumBlocked, and any other name, null included, gives MalwareBlocked.
 */
using PelvaZo.Automation;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Services.Dto.Notifications
{
    public class MwacActionPromptedNotification : RawNotification
    {
        /// <summary>
        /// Leaves ID, TimeStamp and the copied fields unset, unlike the public constructor.
        /// </summary>
        private MwacActionPromptedNotification()
        {
        }

        /// <summary>
        /// details must not be null, because the base call reads details.ThreatName before the body
        /// runs.
        /// </summary>
        [AutomationNotificationTarget(NotificationAutomationTarget.MwacActionPrompted)]

        [AutomationNotificationSetupParameter("rootTelemetry", "GeneralBlockNotification")]

        [AutomationNotificationSetupParameter("details", typeof(MwacActionPromptedDetails))]

        public MwacActionPromptedNotification(string rootTelemetry, MwacActionPromptedDetails details)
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
