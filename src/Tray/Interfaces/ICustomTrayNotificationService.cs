using PelvaZo.Services.Interfaces;

namespace PelvaZo.Tray.Interfaces
{
    /// <summary>Shows the tray notification popups, one at a time.</summary>
    public interface ICustomTrayNotificationService
    {
        /// <summary>Raised with the notification id.</summary>
        event Action<string> NotificationDisplayed;
        /// <summary>Raised with the notification id, the close reason and the clicked button name.</summary>
        event Action<string, string, string> NotificationClosed;
        /// <summary>Shows the popup; NotificationsScheduler sends the next one after NotificationClosed.</summary>
        void Show(ITrayNotificationParameters notification);
        void CloseCurrentNotification(string closeReason, string ctaName);
    }
}
