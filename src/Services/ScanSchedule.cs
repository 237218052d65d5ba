using Draberia.Protection.Interop;

namespace PelvaZo.Services
{
    /// <summary>
    /// When a scheduled scan runs. Recurrence counts Frequency periods between runs.
    /// </summary>
    public class ScanSchedule
    {
        public DateTime StartTime { get; set; }
        public _ScheduleFrequency Frequency { get; set; }
        public int Recurrence { get; set; } = 1;
        public bool RecoveryEnabled { get; set; }
        public bool CheckForUpdates { get; set; }
        public bool CheckLicenseState { get; set; }

        /// <summary>
        /// Non-zero turns smart scanning on.
        /// </summary>
        public int SmartScanFlags { get; set; }
    }
}
