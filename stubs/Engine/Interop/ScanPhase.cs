// Stands in for the protection engine's type-library enum _ScanPhase (COM interop, Draberia.Protection.Interop).
// No member is named by the client; values come from the engine.
namespace Draberia.Protection.Interop
{
    public enum _ScanPhase
    {
    }
}
