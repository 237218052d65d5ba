namespace PelvaZo.Services.Enums
{
    public enum FeatureStatus
    {
        Allowed,
        Disabled,
        Enabled
    }
}
