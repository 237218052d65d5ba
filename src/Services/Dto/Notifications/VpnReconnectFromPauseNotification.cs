/*
 * Builds the notification for a VPN reconnecting after a pause. Its type is Vpn, like the other
 * VPN notifications, and it carries no extra fields.
 */
using PelvaZo.Automation;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Services.Dto.Notifications
{
    public class VpnReconnectFromPauseNotification : RawNotification
    {
        [AutomationNotificationTarget(NotificationAutomationTarget.VpnReconnectFromPause)]
        [AutomationNotificationSetupParameter("rootTelemetry", "notificationVPNReconnectingFromPause")]
        public VpnReconnectFromPauseNotification(string rootTelemetry) : base(rootTelemetry, NotificationType.Vpn)
        {
        }
    }
}
