// Stands in for the protection engine's type-library enum _ArwState (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _ArwState
    {
        ArwStateOn = 1,
        ARWS_ON = 1,
        ARW_Enabled = 1
    }
}
