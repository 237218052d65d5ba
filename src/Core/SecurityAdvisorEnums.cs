namespace PelvaZo.Core
{
    public static class SecurityAdvisorEnums
    {
        /// <summary>Result of asking the server for the account's other devices.</summary>
        public enum ConnectionState
        {
            Success,
            DataNotAvailable,
            Failed
        }

        /// <summary>State of a monitored item; Warning means the item needs attention.</summary>
        public enum ItemState
        {
            Ok,
            Warning
        }

        public enum MonitoredCard
        {
            Protection,
            Scanner,
            Definitions,
            Protocol,
            Updates,
            Maintenance
        }

        /// <summary>The plural names are the same categories as picked on the This PC tab.</summary>
        public enum MonitoredCategory
        {
            CriticalIssue,
            Warning,
            Recommendation,
            Ignored,
            CriticalIssues = CriticalIssue,
            Warnings = Warning,
            Recommendations = Recommendation,
            IgnoredItems = Ignored
        }

        public enum MonitoredItem
        {
            MalwareProtection,
            WebProtection,
            RansomwareProtection,
            ExploitProtection,
            BruteForceProtection,
            TamperProtection,
            BrowserGuard,
            AntiVirusPrograms,
            Firewall,
            RecentScans,
            ScheduledScans,
            MBAutoUpdates,
            WindowsUpdates,
            ChromeUpdates,
            Wifi,
            DeviceUptime,
            StartupImpact
        }

        /// <summary>Band of the protection score, as on the score gauge: below 70, 70 to 79, 80 and up.</summary>
        public enum ProtectionState
        {
            Poor,
            Fair,
            Good
        }
    }
}
