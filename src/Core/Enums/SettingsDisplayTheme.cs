namespace PelvaZo.Core.Enums
{
    /// <summary>The theme chosen in the settings; SystemTheme follows the Windows app theme.</summary>
    public enum SettingsDisplayTheme
    {
        SystemTheme,
        Light,
        Dark
    }
}
