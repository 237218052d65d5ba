/*
 * Prism event carrying the page the main content region should show.
 */
using Prism.Events;

namespace PelvaZo.Core.Events
{
    public class MainContentRegionNavigationRequested : PubSubEvent<IMainContentRegionNavigationParams>
    {
    }
}
