namespace PelvaZo
{
    /// <summary>
    /// Scan state as reported by the scan service. It carries the engine's scanner states
    /// (START_NEW ... FINISHED), the controller's (Running, Pending, FinishWanted, Finished ...)
    /// and the dashboard card's (InProgress, Paused, Completed ...). Names for one change share a
    /// value (below), so the service raises each change once and every reader sees it under the
    /// name it reads. Complete to Failed are the ends ScanNotificationModel stops listening at;
    /// ScsComplete is the results page's name for Finished.
    /// </summary>
    public enum ScanState
    {
        INACTIVE,
        START_NEW,
        ACTIVE,
        PAUSING_FORCED,
        STOPPING,
        Pending,
        LaunchingScan,
        Running,
        RemovalWarningScreen,
        FinishWanted,
        Finished,
        Stopped,
        Failed,
        ScsCompletedWithThreats,
        ScsError,
        ScanRunning = START_NEW,
        InProgress = START_NEW,
        Paused = PAUSING_FORCED,
        FINISHED = Finished,
        Complete = Finished,
        Completed = Finished,
        ScsComplete = Finished,
        Interrupted = Stopped
    }
}
