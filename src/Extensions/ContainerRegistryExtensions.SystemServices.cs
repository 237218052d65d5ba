/*
 * Registers the system-level services as singletons, mostly one interface per implementation.
 * IrisService is the exception: it is registered once by class and then exposed through two
 * interfaces.
 */
using PelvaZo.Core.Interfaces;
using PelvaZo.Services.Interfaces;
using PelvaZo.Tray.Interfaces;
using Prism.Ioc;

namespace PelvaZo.Extensions
{
    public static partial class ContainerRegistryExtensions
    {
        static partial void RegisterSystemServices(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IOSFacilities, OSFacilities>();
            containerRegistry.RegisterSingleton<IRegistryService, RegistryService>();
            containerRegistry.RegisterSingleton<IFileDialogService, FileDialogService>();
            containerRegistry.RegisterSingleton<IDetectionReportSaver, DetectionReportSaver>();
            containerRegistry.RegisterSingleton<ITrialService, TrialService>();
            containerRegistry.RegisterSingleton<ISubscriptionService, SubscriptionService>();
            containerRegistry.RegisterSingleton<IUnsubscriptionService, UnsubscriptionService>();
            containerRegistry.RegisterSingleton<IMemoryService, MemoryService>();
            containerRegistry.RegisterSingleton<ITrayService, TrayService>();
            containerRegistry.RegisterSingleton<ICustomTrayNotificationService, CustomTrayNotificationService>();
            containerRegistry.RegisterSingleton<IWindowsNotificationsFilterService, WindowsNotificationsFilterService>();
            containerRegistry.RegisterSingleton<IrisService>();
            // Both interface lambdas resolve the IrisService singleton, so consumers of
            // IIrisService and IIrisTargetService share one object and its state. Mapping each
            // interface directly to IrisService would give two independent instances.
            containerRegistry.RegisterSingleton<IIrisService>(c => c.Resolve<IrisService>());
            containerRegistry.RegisterSingleton<IIrisTargetService>(c => c.Resolve<IrisService>());
        }
    }
}
