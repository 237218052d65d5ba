/*
 * Registers the data-side services with the Prism container, each as a singleton mapped from
 * interface to implementation. Every resolution of one of these interfaces therefore returns the
 * same shared instance. The container builds each implementation when it is first needed and fills
 * its constructor parameters from the same registrations, so dependencies among these services do
 * not depend on line order. Each interface is mapped once here.
 */
using PelvaZo.Data.Repositories;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Notifications;
using Prism.Ioc;

namespace PelvaZo.Extensions
{
    public static partial class ContainerRegistryExtensions
    {
        static partial void RegisterDataServices(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IMBSettings, MBSettings>();
            containerRegistry.RegisterSingleton<INotificationsManager, NotificationsManager>();
            containerRegistry.RegisterSingleton<INotificationsScheduler, NotificationsScheduler>();
            containerRegistry.RegisterSingleton<IAmplitudeRepository, AmplitudeRepository>();
            containerRegistry.RegisterSingleton<IAdvisorRepository, AdvisorRepository>();
            containerRegistry.RegisterSingleton<ITimerService, TimerService>();
            containerRegistry.RegisterSingleton<IDateTimeService, DateTimeService>();
            containerRegistry.RegisterSingleton<IEnvironmentService, EnvironmentService>();
            containerRegistry.RegisterSingleton<ICartUrlService, CartUrlService>();
            containerRegistry.RegisterSingleton<IEncryptionService, EncryptionService>();
            containerRegistry.RegisterSingleton<ICustomizationService, CustomizationService>();
            containerRegistry.RegisterSingleton<IThemeService, ThemeService>();
        }
    }
}
