// Stands in for the protection engine's type-library enum _VPNIPAddressType (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _VPNIPAddressType
    {
        VPNIPAddressTypeInterface = 0,
        VPNIPAddressTypeVPN = 1,
        VPN_IPADDRESS_PRIVATE = 1
    }
}
