using PelvaZo.Services.Dto.Models;

namespace PelvaZo.Services.Dto.Notifications
{
    /// <summary>
    /// A notification as stored, listed in the notification centre and shown in the tray.
    /// </summary>
    public interface IRawNotification
    {
        string ID { get; }
        NotificationType NotificationType { get; }
        DateTime TimeStamp { get; }
        bool IsRead { get; set; }
        AmplitudeEventProperties ToNotificationTelemetryEventProperties();
    }
}
