/*
 * Records a VPN connection state change. The type Vpn is shared with the other VPN notifications,
 * so ConnectionState carries the difference.
 */
using Draberia.Protection.Interop;
using PelvaZo.Automation;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Services.Dto.Notifications
{
    public class VpnConnectionNotification : RawNotification
    {
        [AutomationNotificationTarget(NotificationAutomationTarget.VpnConnection)]
        [AutomationNotificationSetupParameter("rootTelemetry", "notificationVPNConnected")]
        [AutomationNotificationSetupParameter("connectionState", _VPNConnectionState.VPNConnectionStateConnected)]
        public VpnConnectionNotification(string rootTelemetry, _VPNConnectionState connectionState) : base(rootTelemetry, NotificationType.Vpn)
        {
            // The state is stored unchecked. The setup default is VPNConnectionStateConnected.
            ConnectionState = connectionState;
        }

        public _VPNConnectionState ConnectionState { get; set; }
    }
}
