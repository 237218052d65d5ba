/*
 * Connects container-resolved services at startup. Raw notifications that are inserted or modified
 * go through the Windows notifications filter and then into the scheduler queue, on the UI thread.
 * Advisor history older than 30 days is pruned, and after that every change to a monitored
 * security item appends one snapshot of all items. Each extension method resolves its own
 * dependencies from the container, so the methods do not depend on each other's call order.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Notifications;
using Prism.Ioc;
using Serilog.Events;
using System.Text.Json.Nodes;
using PelvaZo.Core;
using PelvaZo.Data;
using PelvaZo.Data.Repositories;
using Microsoft.EntityFrameworkCore;
using PelvaZo.Extensions;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Tray;
using PelvaZo.Tray.Interfaces;
using MonitoredItem = PelvaZo.Core.SecurityAdvisorEnums.MonitoredItem;

namespace PelvaZo.Extensions
{
    public static class ApplicationExtensions
    {
        /// <summary>
        /// Subscribes only to InsertedOrModified changes. The notification is handed to the manager
        /// unchanged through an identity projection, with the filter service's Filter method as the
        /// predicate, and each accepted notification is added to the scheduler queue.
        /// </summary>
        public static void ResolveNotificationService(this IContainerProvider container)
        {
            var log = container.Resolve<ILoggerFactory>().CreateLogger(nameof(ApplicationExtensions));
            var notificationsManager = container.Resolve<INotificationsManager>();
            var filterService = container.Resolve<IWindowsNotificationsFilterService>();
            var scheduler = container.Resolve<INotificationsScheduler>();

            notificationsManager.SubscribeOnUiThread<IRawNotification>(ItemChangeType.InsertedOrModified,
                notification => scheduler.Add(notification), // Add notification to scheduler queue
                n => n,
                filterService.Filter // Filter it
            );

            log.Info("Initialized CustomTrayNotificationService");
        }

        public static void CleanupNotifications(this IContainerProvider container)
        {
        }

        /// <summary>
        /// Pruning runs once, when this method is called. The change handler attached afterwards
        /// writes one history row per MonitoredItemChanged event.
        /// </summary>
        public static void ResolveAdvisorServices(this IContainerProvider container)
        {
            var advisorService = container.Resolve<ISecurityAdvisorService>();
            IAdvisorRepository advisorRepo = container.Resolve<IAdvisorRepository>();

            // Cache records are insert only, so prune old advisor records to prevent
            // indefinite growth.
            advisorRepo.RemoveAll(entry => entry.Timestamp < DateTime.UtcNow.AddDays(-30));

            advisorService.MonitoredItemChanged += (item) =>
            {
                // Keyed by item type. Dictionary.Add throws if two monitored items share a type,
                // so each type must appear at most once in MonitoredItems.
                var itemStates = new Dictionary<MonitoredItem, AdvisorItemState>();
                foreach (var repoItem in advisorService.MonitoredItems)
                {
                    itemStates.Add(repoItem.Type, new AdvisorItemState() { State = repoItem.State, Ignored = repoItem.Ignored });
                }

                // Every indexer lookup below throws KeyNotFoundException if that type is absent,
                // so MonitoredItems must hold all seventeen listed types. A new MonitoredItem
                // value also needs its own column here.
                var entry = new AdvisorHistory()
                {
                    ChangedItemType = item.Type,
                    WebProtection = itemStates[MonitoredItem.WebProtection],
                    MalwareProtection = itemStates[MonitoredItem.MalwareProtection],
                    RansomwareProtection = itemStates[MonitoredItem.RansomwareProtection],
                    ExploitProtection = itemStates[MonitoredItem.ExploitProtection],
                    Firewall = itemStates[MonitoredItem.Firewall],
                    Wifi = itemStates[MonitoredItem.Wifi],
                    BruteForceProtection = itemStates[MonitoredItem.BruteForceProtection],
                    TamperProtection = itemStates[MonitoredItem.TamperProtection],
                    MBAutoUpdates = itemStates[MonitoredItem.MBAutoUpdates],
                    ChromeUpdates = itemStates[MonitoredItem.ChromeUpdates],
                    WindowsUpdates = itemStates[MonitoredItem.WindowsUpdates],
                    RecentScans = itemStates[MonitoredItem.RecentScans],
                    ScheduledScans = itemStates[MonitoredItem.ScheduledScans],
                    BrowserGuard = itemStates[MonitoredItem.BrowserGuard],
                    DeviceUptime = itemStates[MonitoredItem.DeviceUptime],
                    StartupImpact = itemStates[MonitoredItem.StartupImpact],
                    AntiVirusPrograms = itemStates[MonitoredItem.AntiVirusPrograms]
                };
                // Rows are only ever added here. Between calls to ResolveAdvisorServices, the only
                // limit on growth is the 30-day pruning.
                advisorRepo.Add(entry);
            };
        }
    }
}
