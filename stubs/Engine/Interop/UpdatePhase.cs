// Stands in for the protection engine's type-library enum _UpdatePhase (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _UpdatePhase
    {
        UpdatePhase_CATALOG = 0,
        UpdatePhase_BEGIN_DOWNLOAD = 1,
        UpdatePhase_DOWNLOAD = 2,
        UpdatePhase_INSTALL = 3,
        UpdatePhase_COMPLETE = 4
    }
}
