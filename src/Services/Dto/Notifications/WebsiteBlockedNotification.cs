/*
 * Records a blocked connection as a stored notification. The type is always WebsiteBlocked,
 * whatever ThreatCategory holds, and all six connection fields are copied from the details.
 */
using PelvaZo.Automation;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Services.Dto.Notifications
{
    public class WebsiteBlockedNotification : RawNotification
    {
        /// <summary>
        /// Leaves ID, TimeStamp and all six connection fields unset.
        /// </summary>
        private WebsiteBlockedNotification()
        {
        }

        [AutomationNotificationTarget(NotificationAutomationTarget.WebsiteBlocked)]

        [AutomationNotificationSetupParameter("rootTelemetry", "WebsiteBlockedNotification")]

        [AutomationNotificationSetupParameter("details", typeof(WebsiteBlockedNotificationDetails))]

        public WebsiteBlockedNotification(string rootTelemetry, WebsiteBlockedNotificationDetails details) : base(rootTelemetry, NotificationType.WebsiteBlocked)
        {
            // details must not be null. Each value is copied as it stands, so Port is not
            // range-checked and ThreatCategory stays a raw int.
            Domain = details.Domain;
            IpAddress = details.IpAddress;
            Port = details.Port;
            Direction = details.Direction;
            ProcessPath = details.ProcessPath;
            ThreatCategory = details.ThreatCategory;
        }

        public string Domain { get; set; }
        public string IpAddress { get; set; }
        public int Port { get; set; }
        public bool Direction { get; set; }
        public string ProcessPath { get; set; }
        public int ThreatCategory { get; set; }
    }
}
