/*
 * A point-in-time record for the security advisor: when it was taken, which monitored item
 * triggered it, and the state and ignored flag of every monitored item, each kept as owned columns
 * of the same row.
 */
using static PelvaZo.Core.SecurityAdvisorEnums;

namespace PelvaZo.Data
{
    /// <summary>
    /// A snapshot of every monitored item's state, stored each time one of them changes.
    /// </summary>
    public class AdvisorHistory
    {
        /// <summary>
        /// Key found by Entity Framework's Id naming convention, so the database assigns it on
        /// insert.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Set when the object is constructed, in UTC, not when it is saved.
        /// </summary>
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// Only one item is named here; every other property holds that item's state at the same
        /// moment.
        /// </summary>
        public MonitoredItem ChangedItemType { get; set; }
        public AdvisorItemState AntiVirusPrograms { get; set; }
        public AdvisorItemState BrowserGuard { get; set; }
        public AdvisorItemState BruteForceProtection { get; set; }
        public AdvisorItemState ChromeUpdates { get; set; }
        public AdvisorItemState DeviceUptime { get; set; }
        public AdvisorItemState ExploitProtection { get; set; }
        public AdvisorItemState Firewall { get; set; }
        public AdvisorItemState MBAutoUpdates { get; set; }
        public AdvisorItemState MalwareProtection { get; set; }
        public AdvisorItemState RansomwareProtection { get; set; }
        public AdvisorItemState RecentScans { get; set; }
        public AdvisorItemState ScheduledScans { get; set; }
        public AdvisorItemState StartupImpact { get; set; }
        public AdvisorItemState TamperProtection { get; set; }
        public AdvisorItemState WebProtection { get; set; }
        public AdvisorItemState Wifi { get; set; }
        public AdvisorItemState WindowsUpdates { get; set; }
    }
}
