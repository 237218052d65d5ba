/*
 * Enumerates what the running UI can be asked to do: open pages or dialogs (Show…), start scans
 * (Scan…) and handle notifications.
 */
namespace PelvaZo.Automation
{
    /// <summary>Commands a second instance passes as "--name" (any letter case) to the running UI.</summary>
    public enum AutomationCommand
    {
        ShowDashboard,
        ShowScanner,
        ShowScannerView,
        ShowScannerScanResults,
        ShowScannerScanReports,
        ShowScannerScheduler,
        ShowSettings,
        ShowExclusionSettings,
        ShowAllowlist,
        ShowProtectionDetectionHistory,
        ShowDeviceHealth,
        ShowInstallationSummary,
        ShowDuplicateInstallDialog,
        ShowTheatSummary,
        ShowTrialSummary,
        ShowToastAuto,
        /// <summary>
        /// Members are matched by name, so renaming one changes the argument a second instance must
        /// pass.
        /// </summary>
        ScanQuick,
        ScanCustom,
        ScanActivation,
        HandleSilentActivationError,
        HandleNotificationAction,
        TriggerNotification
    }
}
