namespace PelvaZo
{
    /// <summary>Stored general notification settings.</summary>
    public class NotificationsSettings
    {
        public bool MarketingNotifications { get; set; } = true;
        /// <summary>Minutes the notifiers wait after start-up; null lets each notifier use its own default.</summary>
        public int? StartupDelayMinutes { get; set; }

        public TimeSpan GetStartupDelayOrDefault(int defaultDelayMinutes)
        {
            return TimeSpan.FromMinutes(Math.Max(0, StartupDelayMinutes ?? defaultDelayMinutes));
        }
    }
}
