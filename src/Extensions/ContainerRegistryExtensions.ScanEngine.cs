/*
 * Registers the scan services as singletons; two are also exposed under their interfaces.
 */
using PelvaZo.Engine;
using PelvaZo.Services;
using PelvaZo.Services.Interfaces;
using Prism.Ioc;

namespace PelvaZo.Extensions
{
    public static partial class ContainerRegistryExtensions
    {
        static partial void RegisterScanEngine(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<HistoryService>();
            // Forwarding to the HistoryService registration makes IHistoryService and
            // HistoryService yield one instance. RegisterSingleton<IHistoryService,
            // HistoryService>() would build a second, separate one.
            containerRegistry.RegisterSingleton<IHistoryService>(c => c.Resolve<HistoryService>());
            containerRegistry.RegisterSingleton<ScannerController>();
            // The same forwarding applies here, so ScannerController and IScannerController share
            // one object and its state.
            containerRegistry.RegisterSingleton<IScannerController>(c => c.Resolve<ScannerController>());
            containerRegistry.RegisterSingleton<ICleanService, CleanService>();
            containerRegistry.RegisterSingleton<IScanService, ScanService>();
        }
    }
}
