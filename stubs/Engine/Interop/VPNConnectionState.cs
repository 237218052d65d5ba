// Stands in for the protection engine's type-library enum _VPNConnectionState (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _VPNConnectionState
    {
        VPNConnectionStateUnknown = 0,
        VPNConnectionStateDisconnected = 1,
        VPNCONNECTION_DISCONNECTED = 1,
        VPN_CONNECTION_STATE_DISCONNECTED = 1,
        VPNConnectionStateConnecting = 2,
        VPNCONNECTION_CONNECTING = 2,
        VPN_CONNECTION_CONNECTING = 2,
        VPNConnectionStateConnected = 3,
        VPNCONNECTION_CONNECTED = 3,
        VPN_CONNECTION_STATE_CONNECTED = 3,
        VPNState_Connected = 3,
        VPNConnectionStateDisconnecting = 4,
        VPNCONNECTION_DISCONNECTING = 4,
        VPN_CONNECTION_DISCONNECTING = 4,
        VPNCONNECTION_DISCONNECTED_FORCED = 5
    }
}
