/*
 * Records an automatic VPN connection together with its reason. All VPN notifications share the
 * type Vpn, so the class and AutoConnectReason are what set this one apart.
 */
using Draberia.Protection.Interop;
using PelvaZo.Automation;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Services.Dto.Notifications
{
    public class VpnAutoConnectNotification : RawNotification
    {
        [AutomationNotificationTarget(NotificationAutomationTarget.VpnAutoConnect)]
        [AutomationNotificationSetupParameter("rootTelemetry", "notificationVPNAutoConnected")]
        [AutomationNotificationSetupParameter("autoConnectReason", _VPNAutoConnectReason.VPN_AUTO_CONNECT_REASON_AVC_DETECT)]
        public VpnAutoConnectNotification(string rootTelemetry, _VPNAutoConnectReason autoConnectReason) : base(rootTelemetry, NotificationType.Vpn)
        {
            // The reason is stored as the interop enum value, unchecked. The setup default is
            // VPN_AUTO_CONNECT_REASON_AVC_DETECT.
            AutoConnectReason = autoConnectReason;
        }

        public _VPNAutoConnectReason AutoConnectReason { get; set; }
    }
}
