/*
 * Plain navigation payload for a page that carries no further detail, such as the dashboard.
 */
using PelvaZo.Core.Enums;

namespace PelvaZo.Core.Events
{
    public class MainContentRegionNavigationParams : IMainContentRegionNavigationParams
    {
        public MainContentRegionNavigationParams(MainNavigationPage navigationPage)
        {
            NavigationPage = navigationPage;
        }

        public MainNavigationPage NavigationPage { get; }
    }
}
