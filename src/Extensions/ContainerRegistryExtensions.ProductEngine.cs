/*
 * Registers the engine-facing services as interface-to-implementation singletons, plus EngineStore
 * under its own type.
 */
using PelvaZo.Engine;
using PelvaZo.Services.Interfaces;
using Prism.Ioc;

namespace PelvaZo.Extensions
{
    public static partial class ContainerRegistryExtensions
    {
        static partial void RegisterProductEngine(IContainerRegistry containerRegistry)
        {
            // EngineStore has no interface mapping, so it can only be resolved as the concrete
            // class, and every consumer gets the same instance.
            containerRegistry.RegisterSingleton<EngineStore>();
            containerRegistry.RegisterSingleton<IMBAMService, MBAMService>();
            containerRegistry.RegisterSingleton<IPoliciesService, PoliciesService>();
            containerRegistry.RegisterSingleton<IUpdateService, UpdateService>();
            containerRegistry.RegisterSingleton<ICloudService, CloudService>();
            containerRegistry.RegisterSingleton<ITelemetryService, TelemetryService>();
            containerRegistry.RegisterSingleton<ILogService, LogService>();
            containerRegistry.RegisterSingleton<ILicenseService, LicenseService>();
        }
    }
}
