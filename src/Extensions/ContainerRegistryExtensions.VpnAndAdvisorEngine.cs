/*
 * Fills in one of the registration steps that RegisterServices calls. It registers the VPN,
 * security advisor, trusted advisor score, email collector and analytics API services, each as one
 * shared instance for the whole container.
 */
using PelvaZo.Engine;
using PelvaZo.Services.Interfaces;
using Prism.Ioc;

namespace PelvaZo.Extensions
{
    public static partial class ContainerRegistryExtensions
    {
        static partial void RegisterVpnAndAdvisorEngine(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IVPNService, VPNService>();
            containerRegistry.RegisterSingleton<ISecurityAdvisorService, SecurityAdvisorService>();
            containerRegistry.RegisterSingleton<ITrustedAdvisorScoreService, TrustedAdvisorScoreService>();
            containerRegistry.RegisterSingleton<IEmailCollectorService, EmailCollectorService>();
            containerRegistry.RegisterSingleton<IAmplitudeApi, AmplitudeApi>();
        }
    }
}
