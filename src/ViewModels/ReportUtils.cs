/*
 * Turns engine report values into translated display text and builds the plain-text report. Each
 * converter picks a TranslationService key and falls back to the raw value or the enum name when
 * no key fits. GenerateReport writes a fixed series of labelled sections, using the converters for
 * every coded value, and ends with one line per detection trace.
 */
using System.Globalization;
using System.Text;
using Draberia.Protection.Interop;
using PelvaZo.Services;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// Display texts for report values, and the plain-text form of a report that is saved to a file
    /// or copied to the clipboard.
    /// </summary>
    public static class ReportUtils
    {
        /// <summary>
        /// True picks the Enabled key and false the Disabled key; both go through
        /// TranslationService.
        /// </summary>
        public static string BoolToEnabledDisabled(bool value) => TranslationService.GetValue(value ? "Enabled" : "Disabled");

        /// <summary>
        /// Client types that are not listed, including any new engine value, read as started
        /// automatically.
        /// </summary>
        public static string ConvertClientType(_ClientType clientType) => clientType switch
        {
            _ClientType.CT_DEFAULT => TranslationService.GetValue("InitiatedByUser"),
            _ClientType.SCANNER_CLIENT => TranslationService.GetValue("InitiatedByScheduler"),
            _ClientType.ClientTypeCli => TranslationService.GetValue("InitiatedByCommandLine"),
            _ClientType.ClientTypeCentrallyManaged => TranslationService.GetValue("InitiatedByManagement"),
            _ => TranslationService.GetValue("InitiatedAutomatically")
        };

        /// <summary>
        /// Report object types are names such as "file", "registryKey" or "STARTUP_ITEM"; case,
        /// spaces and underscores do not matter. An unknown type is shown as it is.
        /// </summary>
        public static string ConvertDetectionItemType(string objectType)
        {
            // Example: "STARTUP_ITEM" becomes "startupitem" and "Registry Key" becomes
            // "registrykey", and both match below. Null becomes an empty string, matches nothing
            // and comes back as an empty string.
            string name = (objectType ?? string.Empty).Replace("_", string.Empty).Replace(" ", string.Empty).ToLowerInvariant();
            string key = name switch
            {
                "file" => "ObjectTypeFile",
                "folder" or "directory" => "ObjectTypeFolder",
                "process" => "ObjectTypeProcess",
                "module" => "ObjectTypeModule",
                "archive" => "ObjectTypeArchive",
                "startupitem" or "startup" => "ObjectTypeStartupItem",
                "registrykey" or "registry" => "ObjectTypeRegistryKey",
                "registryvalue" => "ObjectTypeRegistryValue",
                "registrydata" => "ObjectTypeRegistryData",
                "interneturl" or "url" or "website" => "ObjectTypeWebsite",
                "physicalsector" or "bootsector" or "mbr" => "ObjectTypePhysicalSector",
                _ => null
            };
            // Falls back to the given text when no key matched or the translation came back null.
            return (key != null ? TranslationService.GetValue(key) : null) ?? objectType ?? string.Empty;
        }

        /// <summary>
        /// Transitioning is shown as premium, and any state not listed shows its enum name.
        /// </summary>
        public static string ConvertLicense(_LicenseStateEnum licenseState) => licenseState switch
        {
            _LicenseStateEnum.LicenseStateFree => TranslationService.GetValue("Free"),
            _LicenseStateEnum.LicenseStatePremiumTrial => TranslationService.GetValue("LicenseTrial"),
            _LicenseStateEnum.TrialExpired => TranslationService.GetValue("LicenseTrialExpired"),
            _LicenseStateEnum.LicenseStatePremium => TranslationService.GetValue("LicensePremium"),
            _LicenseStateEnum.LicenseStateExpired => TranslationService.GetValue("LicenseExpired"),
            _LicenseStateEnum.Transitioning => TranslationService.GetValue("LicensePremium"),
            _ => licenseState.ToString()
        };

        /// <summary>
        /// The action taken on a detection, such as "quarantine", "delete" or "ignore".
        /// </summary>
        public static string ConvertQuarantineResult(string actionTaken)
        {
            string action = (actionTaken ?? string.Empty).ToLowerInvariant();
            // Arms are tried in order and match word stems, so "Quarantined" and "quarantine" both
            // give ActionQuarantined and "removed" gives ActionDeleted. A null or empty action
            // gives ActionNone.
            string key = action switch
            {
                "" or "none" or "noaction" => "ActionNone",
                _ when action.StartsWith("quarantin") => "ActionQuarantined",
                _ when action.StartsWith("delet") || action.StartsWith("remov") => "ActionDeleted",
                _ when action.StartsWith("ignor") || action.StartsWith("allow") => "ActionIgnored",
                _ when action.StartsWith("block") => "ActionBlocked",
                _ when action.StartsWith("restor") => "ActionRestored",
                _ => null
            };
            // Unknown actions, or a null translation, return the text as given, which may be null.
            return (key != null ? TranslationService.GetValue(key) : null) ?? actionTaken;
        }

        public static string ConvertScanOptionType(_ScanType scanType) => scanType switch
        {
            _ScanType.SCAN_TYPE_THREAT => TranslationService.GetValue("ThreatScan"),
            _ScanType.SCAN_TYPE_QUICK => TranslationService.GetValue("QuickScan"),
            _ScanType.SCAN_TYPE_CUSTOM => TranslationService.GetValue("CustomScan"),
            _ => scanType.ToString()
        };

        /// <summary>
        /// Several engine states share one text: all finished states read as completed, and
        /// stopping or interrupted states read as cancelled. Any other state shows its enum name.
        /// </summary>
        public static string ConvertScanResult(ScanState scanResult) => scanResult switch
        {
            ScanState.Complete or ScanState.Completed or ScanState.Finished or ScanState.FINISHED
                or ScanState.ScsComplete or ScanState.ScsCompletedWithThreats => TranslationService.GetValue("ScanResultCompleted"),
            ScanState.Interrupted or ScanState.Stopped or ScanState.STOPPING or ScanState.FinishWanted => TranslationService.GetValue("ScanResultCancelled"),
            ScanState.Failed or ScanState.ScsError => TranslationService.GetValue("ScanResultFailed"),
            _ => scanResult.ToString()
        };

        /// <summary>
        /// Used for both the PUP and the PUM option; values not listed show the enum name.
        /// </summary>
        public static string PumPupScanOptionConverter(_PupPumHandling handling) => handling switch
        {
            _PupPumHandling.PUP_HANDLING_DELETE => TranslationService.GetValue("Delete"),
            _PupPumHandling.PUP_HANDLING_IGNORE => TranslationService.GetValue("Ignore"),
            _PupPumHandling.PUP_HANDLING_QUARANTINE => TranslationService.GetValue("Quarantine"),
            _ => handling.ToString()
        };

        /// <summary>
        /// The report as text: program and system details, for scans the scan and its options, and
        /// one line per detection (main trace) with its linked traces below it.
        /// </summary>
        public static string GenerateReport(HistoryReport<ReportDetails> reportEntry)
        {
            // A null entry, or an entry without content, gives an empty string rather than a
            // report.
            var report = reportEntry?.ReportContent;
            if (report == null)
            {
                return string.Empty;
            }

            var text = new StringBuilder();
            // The scan sections need SourceDetails, so a scan entry without it is written as a
            // protection report, with the log type in its heading.
            bool isScan = reportEntry.Type == _CCHistoryLogType.Scan && report.SourceDetails != null;
            text.AppendLine(isScan ? "Scan Report" : $"Protection Report ({reportEntry.Type})").AppendLine(new string('-', 40));
            // The date uses the current culture, so its format follows the user's settings.
            AppendLine(text, "Date", report.DetectionLocalDateTime.ToString(CultureInfo.CurrentCulture));
            AppendLine(text, "Log File", $"{report.Id}.json");

            text.AppendLine().AppendLine("-Software Information-");
            AppendLine(text, "Version", report.ApplicationVersion);
            AppendLine(text, "Components Version", report.ComponentsUpdatePackageVersion);
            AppendLine(text, "Update Package Version", report.DbSDKUpdatePackageVersion);
            AppendLine(text, "License", ConvertLicense(report.LicenseState));

            text.AppendLine().AppendLine("-System Information-");
            AppendLine(text, "OS", report.Os);
            AppendLine(text, "CPU", report.Cpu);
            AppendLine(text, "File System", report.FileSystem);
            AppendLine(text, "User", report.LoggedOnUserName);

            if (isScan)
            {
                var source = report.SourceDetails;
                // Missing scan options are replaced by a default instance, so the option lines
                // still print, showing that instance's values.
                var options = source.ScanOptions ?? new ReportScanOptions();
                text.AppendLine().AppendLine("-Scan Summary-");
                AppendLine(text, "Scan Type", ConvertScanOptionType(options.ScanType));
                AppendLine(text, "Scan Initiated By", ConvertClientType(report.ClientType));
                AppendLine(text, "Result", ConvertScanResult(source.ScanResult));
                AppendLine(text, "Objects Scanned", source.ObjectsScanned);
                // Seconds become TimeSpan text: 125 prints as 00:02:05.
                AppendLine(text, "Time Elapsed", TimeSpan.FromSeconds(source.ScanDurationSecs).ToString());

                text.AppendLine().AppendLine("-Scan Options-");
                AppendLine(text, "Memory", BoolToEnabledDisabled(options.ScanMemoryObjects));
                // Startup and Registry both read the single ScanStartupAndRegistry option, so they
                // always show the same value.
                AppendLine(text, "Startup", BoolToEnabledDisabled(options.ScanStartupAndRegistry));
                AppendLine(text, "Registry", BoolToEnabledDisabled(options.ScanStartupAndRegistry));
                AppendLine(text, "File System", BoolToEnabledDisabled(options.ScanFileSystem));
                AppendLine(text, "Archives", BoolToEnabledDisabled(options.ScanArchives));
                AppendLine(text, "Rootkits", BoolToEnabledDisabled(options.ScanRookits));
                AppendLine(text, "Heuristics", BoolToEnabledDisabled(options.UseHeuristics));
                AppendLine(text, "PUP", PumPupScanOptionConverter(options.PupHandling));
                AppendLine(text, "PUM", PumPupScanOptionConverter(options.PumHandling));

                text.AppendLine().AppendLine("-Scan Details-");
                AppendLine(text, "Process", report.ProcessesDetected);
                AppendLine(text, "Module", report.ModulesDetected);
                AppendLine(text, "Registry Key", report.RegistryKeysDetected);
                AppendLine(text, "Registry Value", report.RegistryValuesDetected);
                AppendLine(text, "Registry Data", report.RegistryDataDetected);
                AppendLine(text, "Folder", report.FoldersDetected);
                AppendLine(text, "File", report.FilesDetected);
                AppendLine(text, "Physical Sector", report.PhysicalSectors);
                AppendLine(text, "Detections", report.Detections);
                AppendLine(text, "Ignored", report.DetectionsIgnored);
                AppendLine(text, "Quarantined", report.ObjectsQuarantined);
            }

            text.AppendLine().AppendLine("-Detections-");
            // A null threat list counts as empty and prints the no-detections line.
            var threats = report.Threats ?? Array.Empty<Threat>();
            if (threats.Length == 0)
            {
                text.AppendLine("(No detections)");
            }

            foreach (var threat in threats)
            {
                var main = threat.MainTrace;
                // Each threat starts at column zero. A null main trace still prints a line, with
                // an empty type and path and the none action.
                AppendTrace(text, string.Empty, threat.ThreatName, main?.ObjectType, main?.ObjectPath, main?.ActionTaken);
                if (threat.LinkedTraces == null)
                {
                    // Threats without linked traces print just their main line.
                    continue;
                }

                foreach (var linked in threat.LinkedTraces)
                {
                    // Linked traces repeat the threat name and are indented four spaces, so they
                    // read as belonging to the line above.
                    AppendTrace(text, "    ", threat.ThreatName, linked?.ObjectType, linked?.ObjectPath, linked?.ActionTaken);
                }
            }

            return text.ToString();
        }

        private static void AppendTrace(StringBuilder text, string indent, string threatName, string objectType, string objectPath, string actionTaken)
        {
            // Fields are joined by ", " in this order: threat name, translated type, path,
            // translated action.
            text.AppendLine($"{indent}{threatName}, {ConvertDetectionItemType(objectType)}, {objectPath}, {ConvertQuarantineResult(actionTaken)}");
        }

        /// <summary>
        /// Values are formatted by string interpolation, so a null value leaves "Label: " with
        /// nothing after it.
        /// </summary>
        private static void AppendLine(StringBuilder text, string label, object value) => text.AppendLine($"{label}: {value}");
    }
}
