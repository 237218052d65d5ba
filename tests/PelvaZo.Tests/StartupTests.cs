/*
 * Resolves each startup service, notifier and notification model in a fixed list from a new test
 * container. It then resolves every concrete class in the application assembly whose name ends in
 * ViewModel and whose namespace starts with PelvaZo, apart from the notification-centre item. Each
 * failure is caught and recorded, so one run reports every type that cannot be built instead of
 * stopping at the first.
 */
using PelvaZo.Automation;
using PelvaZo.Core.Interfaces;
using PelvaZo.Data.Repositories;
using PelvaZo.Models;
using PelvaZo.Models.NotificationModels;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Notifications;
using Xunit;

namespace PelvaZo.Tests
{
    public class StartupTests
    {
        [Fact]
        public void ContainerResolvesTheStartupServicesNotifiersAndViewModels()
        {
            using var test = new TestContainer();
            // The synchronization context is installed after the container is built and before
            // anything is resolved.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var startup = new[]
            {
                typeof(IMBAMService), typeof(ITelemetryService), typeof(IAEService), typeof(IARWService), typeof(ICleanService),
                typeof(ICloudService), typeof(ILicenseService), typeof(ILogService), typeof(IPoliciesService),
                typeof(Services.IScannerController), typeof(IScanService), typeof(IUpdateService), typeof(ISPService),
                typeof(IRTPService), typeof(IMWACService), typeof(IMBSettings), typeof(IHistoryService), typeof(IVPNService),
                typeof(IFileDialogService), typeof(IMemoryService), typeof(IUnsubscriptionService), typeof(UpdatedUiNotifier),
                typeof(IOSFacilities), typeof(IDbIntegrityService), typeof(IDefaultSettingsConfigurationService),
                typeof(INotificationsSettingsService), typeof(IAmplitudeApi), typeof(IAmplitudeService), typeof(ISecurityAdvisorService),
                typeof(IAdvisorRepository), typeof(ITrayNotificationTelemetryService), typeof(ITrayService), typeof(IIrisTargetService),
                typeof(IThemeService), typeof(INotificationsManager), typeof(IWindowsNotificationsFilterService), typeof(INotificationsScheduler),
                typeof(ProtectionNotificationModel), typeof(ScanNotificationModel), typeof(VPNNotificationModel), typeof(LicenseNotifier),
                typeof(ScanReminderNotifier), typeof(UpdateNotifier), typeof(SecurityAdvisorNotifier), typeof(ScanNewDownloadsNotifier),
                typeof(TrialLifecycleNotifier), typeof(TrialResetNotifier), typeof(WelcomeToMb5Notifier), typeof(ComputerRebootNotifier),
                typeof(IAutomationCommandManager),
            };
            Type[] types;
            try
            {
                types = typeof(UpdatedUiNotifier).Assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                // When some types fail to load, Types holds null in their place, and the types
                // that did load are still checked.
                types = e.Types.Where(t => t != null).ToArray();
            }
            // A notification-centre item is built by its list for one notification, not by the container.
            var viewModels = types.Where(t => t.IsClass && !t.IsAbstract && t.Name.EndsWith("ViewModel") && t.Namespace.StartsWith("PelvaZo")
                && t.Name != "NotificationsItemViewModel");

            var failures = new List<string>();
            foreach (var type in startup.Concat(viewModels))
            {
                try
                {
                    Assert.NotNull(test.Container.Resolve(type));
                }
                catch (Exception e)
                {
                    // Records the type name with the innermost exception's type and message rather
                    // than the container's wrapping exception.
                    failures.Add($"{type.Name}: {e.GetBaseException().GetType().Name} {e.GetBaseException().Message}");
                }
            }
            // Passes only when no type failed; otherwise the message lists one failure per line.
            Assert.True(failures.Count == 0, string.Join(Environment.NewLine, failures));
        }
    }
}
