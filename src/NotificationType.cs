namespace PelvaZo
{
    public enum NotificationType
    {
        Scan,
        ScanReminder,
        ScanNewDownloads,
        // The upsell's schedule is the scan-new-downloads notifier's own row.
        UpsellScanNewDownload = ScanNewDownloads,
        // ExploitBlocked to WebsiteBlocked are the protection events that the notification
        // centre lists (with PupBlockLimitExceeded); NotificationsViewModel compares by this range.
        ExploitBlocked,
        MalwareBlocked,
        PupBlocked,
        PumBlocked,
        ArwBlocked,
        ArwStopped,
        WebsiteBlocked,
        PupBlockLimitExceeded,
        MWACWebPageBlocked,
        MWACExploitPageBlocked,
        MassUnquarantineCompleted,
        ProtectionDisabled,
        Reboot,
        SecurityAdvisor,
        SupportTool,
        Vpn,
        IrisMessage,
        EulaUpdated,
        DiscountOffer1,
        LicenseNotification_Experiment,
        LicenseTrialNotificationExperiment,
        LifecycleModule,
        NotificationModule,
        TrialAvailableModule,
        WelcomeToMb5Notification
    }
}
