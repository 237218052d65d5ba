namespace PelvaZo.Services.Dto.Notifications
{
    public class ProtectionDisabledNotification : RawNotification
    {
        public ProtectionDisabledNotification(string rootTelemetry) : base(rootTelemetry, NotificationType.ProtectionDisabled)
        {
        }
    }
}
