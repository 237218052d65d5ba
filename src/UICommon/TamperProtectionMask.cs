namespace PelvaZo.UICommon
{
    /// <summary>
    /// The nodes of the tamper protection tree. A leaf is one area bit of
    /// IPoliciesService.ProtectedAreas and a group is the union of its leaves: Registry covers the
    /// scanner (scheduler, scan reports), Files the five settings pages, Process the detection
    /// history (quarantine, history, allow list), Service the subscription page and
    /// UpdateProtection quitting the program.
    /// </summary>
    [Flags]
    public enum TamperProtectionMask : uint
    {
        Registry_HKLM = 0x1,
        Registry_HKCR = 0x2,
        Registry = Registry_HKLM | Registry_HKCR,
        Files_Plugins = 0x4,
        Files_FolderContent = 0x8,
        Files_Folder = 0x10,
        Files_MasterBootRecord = 0x20,
        Files_BootSector = 0x40,
        Files = Files_Plugins | Files_FolderContent | Files_Folder | Files_MasterBootRecord | Files_BootSector,
        Process_Defensive = 0x2000,
        Process_Offensive = 0x4000,
        Process_Cli = 0x8000,
        Process = Process_Defensive | Process_Offensive | Process_Cli,
        Service = 0x10000,
        UpdateProtection = 0x20000,
        AllEnabled = Registry | Files | Process | Service | UpdateProtection
    }
}
