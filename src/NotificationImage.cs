namespace PelvaZo
{
    /// <summary>Illustration shown in a lifecycle tray notification ("notificationImage" parameter).</summary>
    public enum NotificationImage
    {
        ScheduledScanOff,
        TryVPN,
        RtpWarning,
        SettingsTrial,
        Stats,
        MegaBlock,
        TrialReset
    }
}
