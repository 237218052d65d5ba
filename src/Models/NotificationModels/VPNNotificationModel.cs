/*
 * Turns VPN service events into notifications: chosen auto-connect reasons, connect and disconnect
 * transitions, and a reconnect warning during a pause countdown. The constructor subscribes all
 * three handlers. Each handler adds its notification straight to the manager, with no
 * deduplication or scheduling here.
 */
using Draberia.Protection.Interop;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Notifications;

namespace PelvaZo.Models.NotificationModels
{
    public class VPNNotificationModel
    {
        private readonly INotificationsManager _notificationsManager;
        private readonly IVPNService _vpnService;

        public VPNNotificationModel(IVPNService vpnService, INotificationsManager notificationsManager)
        {
            _vpnService = vpnService;
            _notificationsManager = notificationsManager;

            _vpnService.AutoConnectNotificationCallback += OnAutoConnectNotificationCallback;
            _vpnService.ConnectionStateChanged += OnConnectionStateChanged;
            _vpnService.PauseSecondElapsed += OnPauseSecondElapsed;
        }

        private void OnAutoConnectNotificationCallback(_VPNAutoConnectReason reason)
        {
            // Both listed reasons add the same notification, told apart only by the reason stored
            // in it; any other reason adds nothing.
            switch (reason)
            {
                case _VPNAutoConnectReason.VPN_AUTO_CONNECT_REASON_AVC_DETECT:
                    _notificationsManager.Add(
                        new VpnAutoConnectNotification("notificationVPNAutoConnected", reason));
                    break;
                case _VPNAutoConnectReason.VPN_AUTO_CONNECT_REASON_WIFI_SECURITY:
                    _notificationsManager.Add(
                        new VpnAutoConnectNotification("notificationVPNAutoConnected", reason));
                    break;
            }
        }

        private void OnConnectionStateChanged(_VPNConnectionState newState, _VPNStatusCode statusCode)
        {
            // Only the connected and disconnected states notify; every other state adds nothing.
            switch (newState)
            {
                case _VPNConnectionState.VPN_CONNECTION_STATE_DISCONNECTED:
                    _notificationsManager.Add(new VpnConnectionNotification("notificationVPNDisconnected",
                        newState));
                    break;
                case _VPNConnectionState.VPN_CONNECTION_STATE_CONNECTED:
                    _notificationsManager.Add(new VpnConnectionNotification("notificationVPNConnected",
                        newState));
                    break;
            }
        }

        private void OnPauseSecondElapsed(int pauseSecondsRemaining)
        {
            // An equality test, not a threshold, so only the tick reporting exactly 15 seconds
            // left adds the notification; a countdown that never reports 15 adds none.
            if (pauseSecondsRemaining == 15)
            {
                _notificationsManager.Add(
                    new VpnReconnectFromPauseNotification("notificationVPNReconnectingFromPause"));
            }
        }
    }
}
