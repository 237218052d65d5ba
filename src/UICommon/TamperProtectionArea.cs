namespace PelvaZo.UICommon
{
    /// <summary>
    /// Bits of IPoliciesService.ProtectedAreas that guard the settings pages and the allow list;
    /// the same bits as the matching TamperProtectionMask entries.
    /// </summary>
    [Flags]
    public enum TamperProtectionArea : uint
    {
        Preferences = 0x4,
        PreferencesScans = 0x8,
        PreferencesHardening = 0x10,
        PreferencesVPN = 0x20,
        PreferencesNotifications = 0x40,
        AllowList = 0x8000
    }
}
