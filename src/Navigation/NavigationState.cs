namespace PelvaZo.Navigation
{
    /// <summary>States of NavigationService; each names the view shown in a region.</summary>
    public enum NavigationState
    {
        None,
        ClosedState,
        ScanSelect,
        ScanProgress,
        ScanResults,
        ScanThreats,
        ScanScheduler,
        ScanReports,
        DetectionHistoryQuarantine,
        DetectionHistoryAllowedList,
        DetectionHistoryHistory,
        DetectionHistoryOverview,
        DetectionHistoryQuarantineState,
        DetectionHistoryAllowListState,
        DetectionHistoryDetectionHistoryState,
        DetectionHistoryDetectionOverviewState,
        SecurityAdvisorThisPc,
        SecurityAdvisorOtherDevices
    }
}
