// Stands in for the protection engine's type-library enum _ScanPhase (COM interop, Draberia.Protection.Interop).
// No member is named by the client: the scan stand-in reports these, and UiUtils shows the
// "ScanPhase{name}" string of each.
namespace Draberia.Protection.Interop
{
    public enum _ScanPhase
    {
        None = 0,
        StartupItems = 1,
        FileSystem = 2
    }
}
