// Stands in for the protection engine's type-library enum _SpStartMode (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _SpStartMode
    {
        SP_START_NORMAL = 0,
        SP_START_EARLY = 1
    }
}
