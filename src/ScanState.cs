namespace PelvaZo
{
    /// <summary>
    /// Scan state as reported by the scan service. It carries the engine's scanner states
    /// (START_NEW ... FINISHED), the controller's (Running, Pending, FinishWanted, Finished ...)
    /// and the dashboard card's (InProgress, Paused, Completed ...). Complete to Failed are the ends
    /// ScanNotificationModel stops listening at; ScsComplete is the results page's name for Finished.
    /// </summary>
    public enum ScanState
    {
        INACTIVE,
        START_NEW,
        ACTIVE,
        PAUSING_FORCED,
        STOPPING,
        FINISHED,
        Pending,
        LaunchingScan,
        Running,
        ScanRunning,
        RemovalWarningScreen,
        FinishWanted,
        Finished,
        InProgress,
        Paused,
        Complete,
        Interrupted,
        Stopped,
        Failed,
        Completed,
        ScsCompletedWithThreats,
        ScsError,
        ScsComplete = Finished
    }
}
