namespace PelvaZo.Services.Dto.Notifications
{
    public class MwacActionPromptedNotification : RawNotification
    {
        private MwacActionPromptedNotification()
        {
        }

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
