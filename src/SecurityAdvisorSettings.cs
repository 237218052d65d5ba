namespace PelvaZo
{
    /// <summary>Stored security advisor (Trusted Advisor) notification settings.</summary>
    public class SecurityAdvisorSettings
    {
        public bool SecurityAdvisorNotification { get; set; } = true;
        /// <summary>UTC time the last advisor notification was shown; MinValue when never.</summary>
        public DateTime LastNotificationShown { get; set; }
    }
}
