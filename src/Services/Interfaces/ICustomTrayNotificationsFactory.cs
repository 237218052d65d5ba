/*
 * Turns a stored raw notification into the parameters that a tray notification is shown with.
 */
using PelvaZo.Services.Dto.Notifications;

namespace PelvaZo.Services.Interfaces
{
    public interface ICustomTrayNotificationsFactory
    {
        ITrayNotificationParameters Create(IRawNotification rawNotification);
    }
}
