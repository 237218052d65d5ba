// Stands in for the protection engine's type-library enum _AeState (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _AeState
    {
        AeStateOn = 1,
        AES_ON = 1,
        AE_Enabled = 1
    }
}
