// Stands in for the protection engine's type-library enum _MwacState (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _MwacState
    {
        MwacStateOn = 1,
        MWACS_ON = 1,
        MWAC_Enabled = 1
    }
}
