using PelvaZo.Services.Dto.Notifications;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>Queue of notifications waiting to be shown in the tray, one at a time.</summary>
    public interface INotificationsScheduler
    {
        void Add(IRawNotification notification);
    }
}
