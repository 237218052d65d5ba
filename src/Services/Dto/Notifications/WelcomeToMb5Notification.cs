namespace PelvaZo.Services.Dto.Notifications
{
    public class WelcomeToMb5Notification : RawNotification
    {
        public WelcomeToMb5Notification(string rootTelemetry) : base(rootTelemetry, NotificationType.WelcomeToMb5Notification)
        {
        }
    }
}
