// Stands in for the protection engine's type-library enum _VPNStatusCode (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _VPNStatusCode
    {
        OK = 0,
        VPN_SERVICE_ERROR = 1,
        VPN_SERVICE_CANTCONNECT = 2,
        VPN_SERVICE_ERROR_NO_INET_CONN = 3,
        VPN_SERVICE_ERROR_BASE_URL = 4,
        VPN_SERVICE_ERROR_VPN_AIRHOLE_AR = 5
    }
}
