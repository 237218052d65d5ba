using Draberia.Protection.Interop;

namespace PelvaZo.Services.Dto.Notifications
{
    public class VpnAutoConnectNotification : RawNotification
    {
        public VpnAutoConnectNotification(string rootTelemetry, _VPNAutoConnectReason autoConnectReason) : base(rootTelemetry, NotificationType.Vpn)
        {
            AutoConnectReason = autoConnectReason;
        }

        public _VPNAutoConnectReason AutoConnectReason { get; set; }
    }
}
