namespace PelvaZo.Services.Dto.Notifications
{
    public class VpnReconnectFromPauseNotification : RawNotification
    {
        public VpnReconnectFromPauseNotification(string rootTelemetry) : base(rootTelemetry, NotificationType.Vpn)
        {
        }
    }
}
