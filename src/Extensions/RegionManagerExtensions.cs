using Prism.Common;
using Prism.Regions;

namespace PelvaZo.Extensions
{
    public static class RegionManagerExtensions
    {
        /// <summary>
        /// Removes the views shown in the named region; a region that does not exist is left alone.
        /// Each view's view model is told it is left first, as navigating away would tell it, so
        /// it lets go of the services it listens to.
        /// </summary>
        public static void RemoveActiveViewByRegionName(this IRegionManager regionManager, string regionName)
        {
            if (!regionManager.Regions.ContainsRegionWithName(regionName))
            {
                return;
            }

            var region = regionManager.Regions[regionName];
            foreach (var view in region.ActiveViews.ToList())
            {
                MvvmHelpers.ViewAndViewModelAction<INavigationAware>(view, n => n.OnNavigatedFrom(null));
                region.Remove(view);
            }
        }
    }
}
