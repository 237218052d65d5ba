/*
 * Payload contract for main content navigation, with static factories: Dashboard builds a plain
 * MainContentRegionNavigationParams, and Settings wraps a SettingsPage in its own type.
 */
using PelvaZo.Core.Enums;

namespace PelvaZo.Core.Events
{
    /// <summary>Payload of MainContentRegionNavigationRequested: the page the main content shows.</summary>
    public interface IMainContentRegionNavigationParams
    {
        /// <summary>
        /// Each read of this property returns a new instance.
        /// </summary>
        static IMainContentRegionNavigationParams Dashboard => new MainContentRegionNavigationParams(MainNavigationPage.Dashboard);

        MainNavigationPage NavigationPage { get; }

        static IMainContentRegionNavigationParams Settings(SettingsPage settingsPage) => new SettingsMainContentRegionNavigationParams(settingsPage);
    }
}
