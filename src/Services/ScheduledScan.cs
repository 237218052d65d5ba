using Draberia.Protection.Interop;

namespace PelvaZo.Services
{
    /// <summary>
    /// A stored scan schedule: its id, the kind of scan it starts and whether it is the default
    /// scan the program installs.
    /// </summary>
    public class ScheduledScan : ScanSchedule
    {
        public string Id { get; set; }
        public _ScanType ScanType { get; set; }
        public bool IsDefaultScan { get; set; }
    }
}
