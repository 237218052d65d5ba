// Stands in for the protection engine's type-library enum _VPNAutoConnectReason (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _VPNAutoConnectReason
    {
        VPN_AUTO_CONNECT_REASON_AVC_DETECT = 0,
        VPN_AUTO_CONNECT_REASON_WIFI_SECURITY = 1,
        VPN_AUTO_CONNECT_REASON_UNSECURED_WIFI = 2,
        VPN_AUTO_CONNECT_REASON_OPEN_HOTSPOT = 3
    }
}
