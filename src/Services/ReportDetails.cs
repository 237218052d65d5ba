/*
 * Plain data for a history report: ReportDetails holds the machine and program details, the
 * detection counts and the threats. It links to ReportSourceDetails for the scan result, which
 * links to ReportScanOptions for how the scan ran.
 */
using Draberia.Protection.Interop;

namespace PelvaZo.Services
{
    /// <summary>
    /// The full content of a history report: the detections and the machine, program and scan
    /// they were found with. SourceDetails is set for scan reports only.
    /// </summary>
    public class ReportDetails
    {
        public string Id { get; set; }
        public DateTime DetectionDateTime { get; set; }
        /// <summary>
        /// ToLocalTime treats a value of unspecified kind as UTC and leaves a local one unchanged,
        /// so DetectionDateTime should hold UTC.
        /// </summary>
        public DateTime DetectionLocalDateTime => DetectionDateTime.ToLocalTime();
        public string ApplicationVersion { get; set; }
        public string ComponentsUpdatePackageVersion { get; set; }
        public string DbSDKUpdatePackageVersion { get; set; }
        public _LicenseStateEnum LicenseState { get; set; }
        public _ClientType ClientType { get; set; }
        public string Os { get; set; }
        public string Cpu { get; set; }
        public string FileSystem { get; set; }
        public string LoggedOnUserName { get; set; }
        public int Detections { get; set; }
        public int DetectionsIgnored { get; set; }
        public int ObjectsQuarantined { get; set; }
        public int ProcessesDetected { get; set; }
        public int ModulesDetected { get; set; }
        public int FilesDetected { get; set; }
        public int FoldersDetected { get; set; }
        public int PhysicalSectors { get; set; }
        public int RegistryKeysDetected { get; set; }
        public int RegistryValuesDetected { get; set; }
        public int RegistryDataDetected { get; set; }
        public ReportSourceDetails SourceDetails { get; set; }
        /// <summary>
        /// Starts empty, so a report without threats can be enumerated without a null check.
        /// </summary>
        public Threat[] Threats { get; set; } = Array.Empty<Threat>();
    }

    public class ReportSourceDetails
    {
        public ScanState ScanResult { get; set; }
        public int ScanDurationSecs { get; set; }
        public int ObjectsScanned { get; set; }
        /// <summary>
        /// Starts as an empty options object, not null.
        /// </summary>
        public ReportScanOptions ScanOptions { get; set; } = new();
    }

    public class ReportScanOptions
    {
        public _ScanType ScanType { get; set; }
        public bool ScanMemoryObjects { get; set; }
        public bool ScanStartupAndRegistry { get; set; }
        public bool ScanRookits { get; set; }
        public bool ScanArchives { get; set; }
        public bool ScanFileSystem { get; set; }
        public bool UseHeuristics { get; set; }
        public _PupPumHandling PupHandling { get; set; }
        public _PupPumHandling PumHandling { get; set; }
    }
}
