using PelvaZo.Services.Dto.Notifications;

namespace PelvaZo.Services.Interfaces
{
    public interface IWindowsNotificationsFilterService
    {
        /// <summary>True for notifications that may be shown in the tray now.</summary>
        Func<IRawNotification, bool> Filter { get; }
    }
}
