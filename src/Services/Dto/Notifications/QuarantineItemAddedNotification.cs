/*
 * Turns a newly quarantined item into a stored notification typed from its threat name. For
 * example, a name of "PUM.Example" gives PumBlocked, and a lowercase "pup.example" gives
 * MalwareBlocked, because the prefix match is case-sensitive.
 */
using PelvaZo.Automation;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Services.Dto.Notifications
{
    public class QuarantineItemAddedNotification : RawNotification
    {
        /// <summary>
        /// Leaves ID, TimeStamp and both copied fields unset.
        /// </summary>
        private QuarantineItemAddedNotification()
        {
        }

        /// <summary>
        /// details must not be null, because its ThreatName is read in the base call. Here the item
        /// is kept as ObjectPath, not ObjectName.
        /// </summary>
        [AutomationNotificationTarget(NotificationAutomationTarget.QuarantineItemAdded)]

        [AutomationNotificationSetupParameter("rootTelemetry", "RTPBlockedNotification")]

        [AutomationNotificationSetupParameter("details", typeof(QuarantineItemAddedDetails))]

        public QuarantineItemAddedNotification(string rootTelemetry, QuarantineItemAddedDetails details)
            : base(rootTelemetry, GetThreatNotificationType(details.ThreatName))
        {
            ThreatName = details.ThreatName;
            ObjectPath = details.ObjectPath;
        }

        public string ThreatName { get; set; }
        public string ObjectPath { get; set; }
    }
}
