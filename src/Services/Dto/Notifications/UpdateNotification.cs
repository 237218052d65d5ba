namespace PelvaZo.Services.Dto.Notifications
{
    public class UpdateNotification : RawNotification
    {
        public UpdateNotification(string rootTelemetry) : base(rootTelemetry, NotificationType.NotificationModule)
        {
        }
    }
}
