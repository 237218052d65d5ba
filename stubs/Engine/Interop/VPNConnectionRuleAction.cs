// Stands in for the protection engine's type-library enum _VPNConnectionRuleAction (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _VPNConnectionRuleAction
    {
        Require = 0,
        VPNCRA_Require = 0,
        VPNConnectionRuleActionRequireConnection = 0,
        Bypass = 1,
        VPNCRA_Bypass = 1,
        VPNConnectionRuleActionBypassConnection = 1
    }
}
