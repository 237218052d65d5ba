// Stands in for the protection engine's type-library enum _PupPumHandling (COM interop, Draberia.Protection.Interop).
// Values are combo-box indexes (ScanAndDetectionsSettingsViewModel) and match the order of the HandlingOptions lists.
namespace Draberia.Protection.Interop
{
    public enum _PupPumHandling
    {
        PUP_HANDLING_DELETE = 0,
        Heuristics = 0,
        PUP_HANDLING_IGNORE = 1,
        Disabled = 1,
        PUP_HANDLING_QUARANTINE = 2,
        Quarantine = 2,
        OPTION_QUARANTINE = 2
    }
}
