namespace PelvaZo.Services.Dto.Notifications
{
    public class TrialResetNotification : RawNotification
    {
        public TrialResetNotification(string rootTelemetry) : base(rootTelemetry, NotificationType.TrialAvailableModule)
        {
        }
    }
}
