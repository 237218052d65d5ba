/*
 * Region names shared by views and view models, so both sides refer to a region by the same
 * constant rather than by retyped text.
 */
namespace PelvaZo.ViewModels
{
    /// <summary>
    /// Names of the regions the views declare.
    /// </summary>
    public static class RegionNames
    {
        /// <summary>
        /// Each value equals its constant's name, and a region is found by this exact text.
        /// </summary>
        public const string MainWindowSecondaryModalRegion = "MainWindowSecondaryModalRegion";
        public const string ClassicDashboardNotificationArea = "ClassicDashboardNotificationArea";
        public const string ClassicScannerDashboardRegion = "ClassicScannerDashboardRegion";
        public const string ClassicRealTimeProtectionDashboardRegion = "ClassicRealTimeProtectionDashboardRegion";
        public const string ClassicDetectionHistoryDashboardRegion = "ClassicDetectionHistoryDashboardRegion";
        public const string ClassicVPNDashboardRegion = "ClassicVPNDashboardRegion";
        public const string ClassicSecurityAdvisorOtherDevicesRegion = "ClassicSecurityAdvisorOtherDevicesRegion";
    }
}
