/*
 * Builds the program's dependency container in one pass. RegisterServices first sets up Serilog
 * file logging, then the pooled database context factory and the database integrity service. It
 * then registers the UI-level services as shared instances and calls the six partial registration
 * groups declared at the end, which are implemented in the other parts of this class. GetLogFolder
 * picks the log file's folder, and any other caller gets the same folder by the same rule.
 */
using System.IO;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PelvaZo.Automation;
using PelvaZo.Core.Interfaces;
using PelvaZo.Data;
using PelvaZo.Data.Services;
using PelvaZo.Logging;
using PelvaZo.Models;
using PelvaZo.Navigation;
using PelvaZo.NotificationFactories;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Iris.Interfaces;
using PelvaZo.Iris.Services;
using PelvaZo.Tray.Services;
using Prism.Ioc;
using Serilog;
using Serilog.Core;

namespace PelvaZo.Extensions
{
    /// <summary>
    /// The program's registrations: App.RegisterTypes calls these, and tests build their container
    /// with the same calls.
    /// </summary>
    public static partial class ContainerRegistryExtensions
    {
        /// <summary>
        /// The environment variable that GetLogFolder reads; an empty or whitespace value counts as
        /// unset.
        /// </summary>
        public const string LogFolderVariable = "PELVAZO_LOG_PATH";

        /// <summary>
        /// Returns the same registry so calls can be chained. A caller may pass its own level
        /// switch to change the minimum log level while the program runs; otherwise a fresh switch
        /// is made here, which starts at Serilog's default of Information.
        /// </summary>
        public static IContainerRegistry RegisterServices(this IContainerRegistry containerRegistry, LoggingLevelSwitch loggingLevelSwitch = null)
        {
            var services = containerRegistry.GetServiceCollection();
            loggingLevelSwitch ??= new LoggingLevelSwitch();
            // Writes ui.log under GetLogFolder, starts a new file each day and keeps at most seven
            // files, so roughly the last week of logs survives; the switch decides which levels
            // are written.
            services.UseSerilog(configuration => configuration
                .MinimumLevel.ControlledBy(loggingLevelSwitch)
                .WriteTo.File(Path.Combine(GetLogFolder(), "ui.log"), rollingInterval: RollingInterval.Day, retainedFileCountLimit: 7), true);

            // The pooled factory reuses context instances, so consumers should create and dispose
            // a context per unit of work rather than hold one.
            var dbOptions = AppDbContext.CreateOptions();
            containerRegistry.RegisterInstance<IDbContextFactory<AppDbContext>>(new PooledDbContextFactory<AppDbContext>(dbOptions));
            // The integrity service gets two lambdas: one builds a context from a given pass value
            // with fresh options outside the pool, and one deletes the database. Nothing is opened
            // or deleted until the service calls them.
            containerRegistry.RegisterSingleton<IDbIntegrityService>(c => new DbIntegrityService(c.Resolve<ILoggerFactory>(),
                pass => new AppDbContext(AppDbContext.CreateOptions(null, pass)), logger => AppDbContext.DeleteDatabase(logger)));

            containerRegistry.RegisterSingleton<IAmplitudeService, AmplitudeService>();
            containerRegistry.RegisterSingleton<IBrowserGuardService, BrowserGuardService>();
            containerRegistry.RegisterSingleton<IDefaultSettingsConfigurationService, DefaultSettingsConfigurationService>();
            containerRegistry.RegisterSingleton<INotificationsService, NotificationsService>();
            containerRegistry.RegisterSingleton<INotificationsSettingsService, NotificationsSettingsService>();
            containerRegistry.RegisterSingleton<ISettingsOverrideService, SettingsOverrideService>();
            containerRegistry.RegisterSingleton<IWindowLayoutService, WindowLayoutService>();
            containerRegistry.RegisterSingleton<ITrayNotificationTelemetryService, TrayNotificationTelemetryService>();
            containerRegistry.RegisterSingleton<ICustomTrayNotificationsFactory, CustomTrayNotificationsFactory>();
            containerRegistry.RegisterSingleton<IIrisCommandService, IrisCommandService>();
            containerRegistry.RegisterSingleton<INavigationService, NavigationService>();
            containerRegistry.RegisterSingleton<IScannerNavigator, ScannerNavigator>();
            containerRegistry.RegisterSingleton<IAutomationCommandManager, AutomationCommandManager>();
            // The notifier is registered as itself, and its interface is mapped to that same
            // registration, so resolving either type gives the one instance. Mapping the interface
            // straight to the class would create a second, separate singleton.
            containerRegistry.RegisterSingleton<UpdatedUiNotifier>();
            containerRegistry.RegisterSingleton<IUpdatedUiNotifier>(c => c.Resolve<UpdatedUiNotifier>());

            // Each of these is a partial void method declared below. One with no implementing part
            // is removed when the code compiles, so its call does nothing.
            RegisterScanEngine(containerRegistry);
            RegisterProtectionEngine(containerRegistry);
            RegisterProductEngine(containerRegistry);
            RegisterVpnAndAdvisorEngine(containerRegistry);
            RegisterDataServices(containerRegistry);
            RegisterSystemServices(containerRegistry);
            return containerRegistry;
        }

        /// <summary>
        /// The log folder: PELVAZO_LOG_PATH, or "logs" beside the database.
        /// </summary>
        public static string GetLogFolder()
        {
            string folder = Environment.GetEnvironmentVariable(LogFolderVariable);
            // With the variable unset, the folder is "logs" beside the database file; for example,
            // a database at C:\Data\app.db gives C:\Data\logs. When GetDirectoryName returns null,
            // as for a root path, the program's base directory is used instead.
            return string.IsNullOrWhiteSpace(folder)
                ? Path.Combine(Path.GetDirectoryName(AppDbContext.GetDatabasePath()) ?? AppContext.BaseDirectory, "logs")
                : folder;
        }

        /// <summary>
        /// Registration groups implemented in the other parts of this partial class; because they
        /// are partial void, any of them may be left unimplemented.
        /// </summary>
        static partial void RegisterScanEngine(IContainerRegistry containerRegistry);
        static partial void RegisterProtectionEngine(IContainerRegistry containerRegistry);
        static partial void RegisterProductEngine(IContainerRegistry containerRegistry);
        static partial void RegisterVpnAndAdvisorEngine(IContainerRegistry containerRegistry);
        static partial void RegisterDataServices(IContainerRegistry containerRegistry);
        static partial void RegisterSystemServices(IContainerRegistry containerRegistry);
    }
}
