namespace PelvaZo.Services.Enums
{
    public enum FeatureStatus
    {
        Allowed,
        Disabled,
        // "On" is read under both names (the notification settings page reads Allowed, the
        // downloads notifier Enabled), so both are one value.
        Enabled = Allowed
    }
}
