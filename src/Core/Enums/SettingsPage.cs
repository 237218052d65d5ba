namespace PelvaZo.Core.Enums
{
    public enum SettingsPage
    {
        Settings,
        General,
        ScansDetections,
        Protection,
        VPN,
        Notification,
        SecurityAdvisor,
        // Named by what the caller shows: each is the settings page that holds it.
        Detections = ScansDetections,
        Scanner = ScansDetections,
        RealTimeProtection = Protection,
        TamperProtection = Protection,
        AntivirusSettingsGeneral = General,
        AntivirusSettingsRealtimeProtection = Protection,
        VirtualPrivateNetworkSettings = VPN
    }
}
