// Stands in for the protection engine's type-library enum _ScanPriority (COM interop, Draberia.Protection.Interop).
// Value is the combo-box index (ScanAndDetectionsSettingsViewModel.ScanPriority).
namespace Draberia.Protection.Interop
{
    public enum _ScanPriority
    {
        NORMAL = 0
    }
}
