using System.Reflection;
using Microsoft.Extensions.Logging;
using Prism.Ioc;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>
    /// Removes from the long-lived services' events every handler that belongs to a view model, a
    /// view or a UI helper, so that the views of a closed window can be collected. The notifiers'
    /// and services' own handlers stay.
    /// </summary>
    public class UnsubscriptionService : IUnsubscriptionService
    {
        private static readonly Type[] ServiceTypes =
        {
            typeof(IMBAMService), typeof(ILicenseService), typeof(IPoliciesService), typeof(IRTPService), typeof(IARWService),
            typeof(IAEService), typeof(IMWACService), typeof(ISPService), typeof(IScanService), typeof(IScannerController),
            typeof(ICleanService), typeof(ICloudService), typeof(IHistoryService), typeof(IUpdateService), typeof(ITelemetryService),
            typeof(IVPNService), typeof(ISecurityAdvisorService), typeof(ITrustedAdvisorScoreService)
        };

        private static readonly string[] UiNamespaces = { "PelvaZo.ViewModels", "PelvaZo.Views", "PelvaZo.Helpers" };
        private readonly IContainerProvider _container;
        private readonly ILogger<UnsubscriptionService> _logger;

        public UnsubscriptionService(IContainerProvider container, ILogger<UnsubscriptionService> logger)
        {
            _container = container;
            _logger = logger;
        }

        public void ExecuteAllServiceUnsubscriptions()
        {
            int removed = 0;
            foreach (var service in ServiceTypes.Select(_container.Resolve))
            {
                for (var type = service.GetType(); type != null; type = type.BaseType)
                {
                    const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                    // A field-like event is stored in a delegate field of the event's name.
                    foreach (var field in type.GetFields(flags).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType) && type.GetEvent(f.Name, flags) != null))
                    {
                        var handlers = ((Delegate)field.GetValue(service))?.GetInvocationList() ?? Array.Empty<Delegate>();
                        var kept = handlers.Where(h => !IsUiHandler(h)).ToArray();
                        removed += handlers.Length - kept.Length;
                        field.SetValue(service, Delegate.Combine(kept));
                    }
                }
            }

            _logger.LogDebug("Removed {Count} UI handlers from the services' events", removed);
        }

        private static bool IsUiHandler(Delegate handler)
        {
            // A lambda's closure class is nested in the class that wrote it.
            for (var type = handler.Target?.GetType() ?? handler.Method.DeclaringType; type != null; type = type.DeclaringType)
            {
                if (UiNamespaces.Any(ns => type.Namespace?.StartsWith(ns, StringComparison.Ordinal) == true))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
