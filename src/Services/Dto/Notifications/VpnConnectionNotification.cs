using Draberia.Protection.Interop;

namespace PelvaZo.Services.Dto.Notifications
{
    public class VpnConnectionNotification : RawNotification
    {
        public VpnConnectionNotification(string rootTelemetry, _VPNConnectionState connectionState) : base(rootTelemetry, NotificationType.Vpn)
        {
            ConnectionState = connectionState;
        }

        public _VPNConnectionState ConnectionState { get; set; }
    }
}
