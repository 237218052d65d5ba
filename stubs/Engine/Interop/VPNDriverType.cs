// Stands in for the protection engine's type-library enum _VPNDriverType (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _VPNDriverType
    {
        VPNDRIVERTYPE_WIREGUARD_NT = 0,
        VPNDriverTypeWireGuardNT = 0,
        VPNDRIVERTYPE_WIREGUARD_NAT = 1,
        VPND_Wireguard = 1
    }
}
