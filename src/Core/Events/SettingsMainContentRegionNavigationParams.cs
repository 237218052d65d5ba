using PelvaZo.Core.Enums;

namespace PelvaZo.Core.Events
{
    /// <summary>
    /// Asks the main content region for the settings, opened on SettingsPage.
    /// </summary>
    public class SettingsMainContentRegionNavigationParams : IMainContentRegionNavigationParams
    {
        public SettingsMainContentRegionNavigationParams(SettingsPage settingsPage)
        {
            SettingsPage = settingsPage;
        }

        public MainNavigationPage NavigationPage => MainNavigationPage.Settings;

        public SettingsPage SettingsPage { get; }
    }
}
