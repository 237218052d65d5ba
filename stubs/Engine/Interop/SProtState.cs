// Stands in for the protection engine's type-library enum _SProtState (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _SProtState
    {
        SPROT_ENABLED = 1
    }
}
