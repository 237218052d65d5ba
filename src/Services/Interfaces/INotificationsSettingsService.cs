using PelvaZo.Services.Dto;

namespace PelvaZo.Services.Interfaces
{
    public interface INotificationsSettingsService
    {
        void Configure();
        NotificationSettings GetSettings(NotificationType notificationType);
        /// <summary>update gets the stored settings (null when none) and returns the settings to store.</summary>
        void AddOrUpdate(NotificationType notificationType, Func<NotificationSettings, NotificationSettings> update);
    }
}
