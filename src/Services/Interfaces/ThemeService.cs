/*
 * Resolves the theme to show from the stored choice and the Windows light or dark setting, and
 * reports Windows changes to listeners. The stored choice is read from the settings database on
 * every access. The Windows theme is cached in _systemTheme, read once at construction and again
 * on each General preference change.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Win32;
using PelvaZo.Core.Enums;
using PelvaZo.Services.Dto;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>
    /// The chosen theme is kept as ApplicationSettings.Theme (a SettingsDisplayTheme name). The
    /// Windows theme is the registry's AppsUseLightTheme, Light when it cannot be read.
    /// </summary>
    public class ThemeService : IThemeService
    {
        private const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

        private readonly IMBSettings _settings;
        /// <summary>
        /// Captured when the service is constructed. A null context means the event is raised on
        /// the SystemEvents thread.
        /// </summary>
        private readonly SynchronizationContext _uiContext = SynchronizationContext.Current;
        private Theme _systemTheme;

        public ThemeService(IMBSettings settings)
        {
            _settings = settings;
            _systemTheme = ReadSystemTheme();
            if (OperatingSystem.IsWindows())
            {
                ListenForSystemThemeChanges();
            }
        }

        /// <summary>
        /// Raised on the constructing thread's context, only while the system theme is chosen.
        /// </summary>
        public event Action<Theme> SystemThemeChanged;

        public Theme Theme => SettingsDisplayTheme switch
        {
            SettingsDisplayTheme.Light => Theme.Light,
            SettingsDisplayTheme.Dark => Theme.Dark,
            _ => _systemTheme
        };

        public SettingsDisplayTheme SettingsDisplayTheme
        {
            // A missing or unparseable name falls back to SystemTheme; "Dark" gives Dark.
            get => Enum.TryParse(_settings.GetModel<ApplicationSettings>().Theme, out SettingsDisplayTheme theme) ? theme : SettingsDisplayTheme.SystemTheme;
            set => _settings.AddOrUpdate<ApplicationSettings>(s => s.Theme = value.ToString());
        }

        private static Theme ReadSystemTheme()
        {
            if (!OperatingSystem.IsWindows())
            {
                return Theme.Light;
            }

            using RegistryKey key = Registry.CurrentUser.OpenSubKey(PersonalizeKey);
            // 0 means dark. A value of 1, a missing value or a value that is not an integer all
            // give Light.
            return key?.GetValue("AppsUseLightTheme") is int useLight && useLight == 0 ? Theme.Dark : Theme.Light;
        }

        // Kept apart so that SystemEvents, which needs Windows, is only loaded there.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ListenForSystemThemeChanges()
        {
            SystemEvents.UserPreferenceChanged += (_, e) =>
            {
                // Only General changes are checked. The registry is re-read and compared, so other
                // changes in that category raise nothing.
                if (e.Category == UserPreferenceCategory.General)
                {
                    OnSystemPreferenceChanged();
                }
            };
        }

        private void OnSystemPreferenceChanged()
        {
            Theme theme = ReadSystemTheme();
            if (theme == _systemTheme)
            {
                return;
            }

            // The cache is updated even while a fixed theme is chosen, so Theme is current if the
            // user later switches to the system theme.
            _systemTheme = theme;
            if (SettingsDisplayTheme != SettingsDisplayTheme.SystemTheme)
            {
                return;
            }

            if (_uiContext == null)
            {
                SystemThemeChanged?.Invoke(theme);
            }
            else
            {
                // Post is asynchronous, so handlers run later on the UI thread with the theme read
                // here.
                _uiContext.Post(_ => SystemThemeChanged?.Invoke(theme), null);
            }
        }
    }
}
