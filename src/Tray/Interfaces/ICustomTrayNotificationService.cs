namespace PelvaZo.Tray.Interfaces
{
    /// <summary>Shows the tray notification popups, one at a time.</summary>
    public interface ICustomTrayNotificationService
    {
        /// <summary>Raised with the notification id.</summary>
        event Action<string> NotificationDisplayed;
        /// <summary>Raised with the notification id, the close reason and the clicked button name.</summary>
        event Action<string, string, string> NotificationClosed;
        void CloseCurrentNotification(string closeReason, string ctaName);
    }
}
