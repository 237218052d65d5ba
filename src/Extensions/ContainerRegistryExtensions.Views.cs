using Prism.Ioc;

namespace PelvaZo.Extensions
{
    public static partial class ContainerRegistryExtensions
    {
        /// <summary>
        /// The views the code navigates to and the dialogs it opens, under the names it uses.
        /// </summary>
        public static IContainerRegistry RegisterViews(this IContainerRegistry containerRegistry)
        {
            return containerRegistry;
        }
    }
}
