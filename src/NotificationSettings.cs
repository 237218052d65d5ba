namespace PelvaZo
{
    /// <summary>Stored schedule of one recurring notification type (a database row).</summary>
    public class NotificationSettings
    {
        public int Id { get; set; }
        public NotificationType NotificationType { get; set; }
        public bool Enabled { get; set; }
        public TimeSpan Interval { get; set; }
        /// <summary>UTC time before which the notification is not shown again.</summary>
        public DateTime NextDisplayTime { get; set; }
    }
}
