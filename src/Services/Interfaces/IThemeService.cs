using PelvaZo.Core.Enums;

namespace PelvaZo.Services.Interfaces
{
    public interface IThemeService
    {
        /// <summary>Raised with the theme to show when the Windows theme changes.</summary>
        event Action<Theme> SystemThemeChanged;
        /// <summary>The theme shown: the chosen one, or the Windows one when the setting follows the system.</summary>
        Theme Theme { get; }
        SettingsDisplayTheme SettingsDisplayTheme { get; set; }
    }
}
