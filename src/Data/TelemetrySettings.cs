namespace PelvaZo.Data
{
    /// <summary>
    /// How analytics events are batched and kept; the database holds exactly one row.
    /// </summary>
    public class TelemetrySettings
    {
        public int Id { get; set; }
        public int BatchTimerIntervalMinutes { get; set; }
        public int StoredEventMaxAgeDays { get; set; }
        public int RequestMaxBatchCount { get; set; }
    }
}
