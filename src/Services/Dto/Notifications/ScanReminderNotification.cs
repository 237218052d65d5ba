namespace PelvaZo.Services.Dto.Notifications
{
    public class ScanReminderNotification : RawNotification
    {
        public ScanReminderNotification(string rootTelemetry) : base(rootTelemetry, NotificationType.ScanReminder)
        {
        }
    }
}
