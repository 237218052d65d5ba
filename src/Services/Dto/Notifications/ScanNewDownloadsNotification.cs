namespace PelvaZo.Services.Dto.Notifications
{
    public class ScanNewDownloadsNotification : RawNotification
    {
        public ScanNewDownloadsNotification(string rootTelemetry) : base(rootTelemetry, NotificationType.ScanNewDownloads)
        {
        }
    }
}
