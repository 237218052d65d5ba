// Stands in for the protection engine's type-library enum _VPNConnectionRuleType (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _VPNConnectionRuleType
    {
        Process = 0,
        IPv4 = 1,
        Port = 2
    }
}
