/*
 * Returns the system idle setting and the scan-new-downloads feature status, each wrapped in a
 * SettingsOverrideEntry of its value type.
 */
using PelvaZo.Services.Dto;
using PelvaZo.Services.Enums;

namespace PelvaZo.Services.Interfaces
{
    public interface ISettingsOverrideService
    {
        SettingsOverrideEntry<bool> GetSystemIdle();
        SettingsOverrideEntry<FeatureStatus> GetScanNewDownloads();
    }
}
