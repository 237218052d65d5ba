// Stands in for the protection engine's type-library enum _VPNConnectionMode (COM interop, Draberia.Protection.Interop).
// Values are combo-box indexes (VPNSettingsViewModel.ConnectionModeIndex).
namespace Draberia.Protection.Interop
{
    public enum _VPNConnectionMode
    {
        VPNConnectionModeDefault = 0,
        VPN_MODE_DEFAULT = 0,
        VPNConnectionModeMultihopAutomatic = 1,
        VPNConnectionModeMultihopManual = 2
    }
}
