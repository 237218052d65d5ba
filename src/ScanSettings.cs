namespace PelvaZo
{
    /// <summary>Stored scan notification settings.</summary>
    public class ScanSettings
    {
        public bool ScanReminder { get; set; }
        /// <summary>Days between a scan and the next reminder.</summary>
        public int ScanReminderInterval { get; set; } = 30;
        /// <summary>UTC time of the next reminder; MinValue when none is pending.</summary>
        public DateTime NextScanReminderTimeUtc { get; set; }
        public bool ScheduledScansCompleteWithoutThreats { get; set; }
        public bool SecuritySummary { get; set; } = true;
    }
}
