using PelvaZo.Services.Dto.Models;

namespace PelvaZo.Services.Dto.Notifications
{
    /// <summary>
    /// Base of every stored notification. A new notification gets a fresh GUID as its ID and the
    /// current UTC time; RootTelemetry names it in analytics and is the Content of its events.
    /// </summary>
    public abstract class RawNotification : IRawNotification
    {
        // Used by Entity Framework when it loads a stored notification.
        protected RawNotification()
        {
        }

        protected RawNotification(string rootTelemetry, NotificationType notificationType)
        {
            ID = Guid.NewGuid().ToString();
            TimeStamp = DateTime.UtcNow;
            RootTelemetry = rootTelemetry;
            NotificationType = notificationType;
        }

        public string ID { get; set; }
        public NotificationType NotificationType { get; set; }
        public DateTime TimeStamp { get; set; }
        public bool IsRead { get; set; }
        public string RootTelemetry { get; set; }

        public virtual AmplitudeEventProperties ToNotificationTelemetryEventProperties()
        {
            return new AmplitudeEventProperties { Content = RootTelemetry };
        }

        /// <summary>
        /// Threat names starting with PUP or PUM get their own type; any other threat is malware.
        /// </summary>
        protected static NotificationType GetThreatNotificationType(string threatName)
        {
            if (threatName?.StartsWith("PUP") == true)
            {
                return NotificationType.PupBlocked;
            }

            return threatName?.StartsWith("PUM") == true ? NotificationType.PumBlocked : NotificationType.MalwareBlocked;
        }
    }
}
