namespace PelvaZo.Navigation
{
    /// <summary>States of NavigationService; each names the view shown in a region.</summary>
    public enum NavigationState
    {
        /// <summary>Leaving the detection history panel: closes the regions, as ClosedState.</summary>
        None = ClosedState,
        ClosedState = 1,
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
        // The navigation table's names of the four detection history states above.
        DetectionHistoryQuarantineState = DetectionHistoryQuarantine,
        DetectionHistoryAllowListState = DetectionHistoryAllowedList,
        DetectionHistoryDetectionHistoryState = DetectionHistoryHistory,
        DetectionHistoryDetectionOverviewState = DetectionHistoryOverview,
        SecurityAdvisorThisPc,
        SecurityAdvisorOtherDevices
    }
}
