namespace PelvaZo
{
    /// <summary>How the tray shows one notification.</summary>
    public class TrayNotificationOptions
    {
        /// <summary>The notification's ID, so the tray can relate its window to the notification.</summary>
        public Guid Id { get; set; }
        public bool AutoDismiss { get; set; }
        /// <summary>Milliseconds before an auto-dismissed notification closes.</summary>
        public int TimeoutDuration { get; set; }
        /// <summary>Category reported instead of the notification's own, when set.</summary>
        public string OverrideCategory { get; set; }
    }
}
