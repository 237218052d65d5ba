namespace PelvaZo.Core.Enums
{
    public enum SettingsPage
    {
        Settings,
        General,
        ScansDetections,
        Detections,
        Scanner,
        Protection,
        RealTimeProtection,
        VPN,
        Notification,
        SecurityAdvisor,
        TamperProtection,
        AntivirusSettingsGeneral,
        AntivirusSettingsRealtimeProtection,
        VirtualPrivateNetworkSettings
    }
}
