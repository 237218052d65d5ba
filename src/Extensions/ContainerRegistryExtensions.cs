using Prism.Ioc;

namespace PelvaZo.Extensions
{
    /// <summary>
    /// The program's registrations: App.RegisterTypes calls these, and tests build their container
    /// with the same calls.
    /// </summary>
    public static class ContainerRegistryExtensions
    {
        public static IContainerRegistry RegisterServices(this IContainerRegistry containerRegistry)
        {
            return containerRegistry;
        }

        public static IContainerRegistry RegisterViews(this IContainerRegistry containerRegistry)
        {
            return containerRegistry;
        }
    }
}
