/*
 * Registers the protection services, each as a singleton behind its interface, so every consumer
 * of an interface shares one instance of its implementation.
 */
using PelvaZo.Engine;
using PelvaZo.Services.Interfaces;
using Prism.Ioc;

namespace PelvaZo.Extensions
{
    public static partial class ContainerRegistryExtensions
    {
        static partial void RegisterProtectionEngine(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IRTPService, RTPService>();
            containerRegistry.RegisterSingleton<IAEService, AEService>();
            containerRegistry.RegisterSingleton<IARWService, ARWService>();
            containerRegistry.RegisterSingleton<IMWACService, MWACService>();
            containerRegistry.RegisterSingleton<ISPService, SPService>();
        }
    }
}
