using Prism.Regions;

namespace PelvaZo.Extensions
{
    public static class RegionManagerExtensions
    {
        /// <summary>
        /// Removes the views shown in the named region; a region that does not exist is left alone.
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
                region.Remove(view);
            }
        }
    }
}
