namespace PelvaZo.Services.Interfaces
{
    /// <summary>Sends analytics events for tray notifications; it subscribes when it is created.</summary>
    public interface ITrayNotificationTelemetryService
    {
    }
}
