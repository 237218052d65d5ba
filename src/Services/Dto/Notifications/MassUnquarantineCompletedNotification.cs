namespace PelvaZo.Services.Dto.Notifications
{
    public class MassUnquarantineCompletedNotification : RawNotification
    {
        public MassUnquarantineCompletedNotification(string rootTelemetry) : base(rootTelemetry, NotificationType.MassUnquarantineCompleted)
        {
        }
    }
}
