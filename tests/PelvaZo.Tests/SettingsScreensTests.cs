/*
 * Checks, once for each stored value (Allowed and Enabled), that an enabled ScanNewDownloads
 * override both shows and switches on the downloads-scan option on the notification settings page.
 * It also checks that the downloads notifier then produces its reminder once that reminder is due.
 * The test puts a file in a Downloads folder beside the test database and points HOME at that
 * folder's parent. It then publishes a settings change to the notifier, stores the override row
 * and opens the page. Last, it backdates the reminder's next display time and launches the
 * notifier.
 */
using System.IO;
using System.Threading;
using Microsoft.EntityFrameworkCore;
using PelvaZo.Data;
using PelvaZo.Data.Extensions;
using PelvaZo.Events;
using PelvaZo.Models.NotificationModels;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Notifications;
using PelvaZo.ViewModels;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using Xunit;

namespace PelvaZo.Tests
{
    public class SettingsScreensTests
    {
        [Theory]
        [InlineData(nameof(FeatureStatus.Allowed))]
        [InlineData(nameof(FeatureStatus.Enabled))]
        public void ADownloadsScanOverrideThePageShowsAsOnLetsTheNotifierShowItsReminder(string storedValue)
        {
            // This test runs with no synchronization context on the thread, unlike SettingsTests,
            // which installs a plain one.
            SynchronizationContext.SetSynchronizationContext(null);
            using var test = new TestContainer(r => r.RegisterInstance<IDialogService>(new AnsweringDialogs()));
            test.Container.EnsureDatabaseCreated();
            string home = Environment.GetEnvironmentVariable("HOME");
            string downloads = Path.Combine(Path.GetDirectoryName(test.DatabasePath), "Downloads");
            Directory.CreateDirectory(downloads);
            File.WriteAllText(Path.Combine(downloads, "setup.exe"), "new");
            // HOME is changed only after the folder is filled, and the finally block puts the old
            // value back even when an assertion fails.
            Environment.SetEnvironmentVariable("HOME", Path.GetDirectoryName(test.DatabasePath));
            try
            {
                var settings = test.Resolve<INotificationsSettingsService>();
                settings.Configure();
                var notifier = test.Resolve<ScanNewDownloadsNotifier>();
                test.Resolve<IEventAggregator>().GetEvent<ScanNewDownloadsSettingsChangedEvent>().Publish((true, TimeSpan.FromHours(1), true));
                using (var db = test.Resolve<IDbContextFactory<AppDbContext>>().CreateDbContext())
                {
                    // The override is stored by enum name, so the theory writes "Allowed" on one
                    // run and "Enabled" on the other.
                    db.Add(new OverridableSettings { Type = OverrideSetting.ScanNewDownloads, Enabled = true, Value = storedValue });
                    db.SaveChanges();
                }

                var page = test.Resolve<NotificationSettingsViewModel>();
                page.OnNavigatedTo(new NavigationContext(null, "NotificationSettingsView"));
                Assert.True(page.ShowScanNewDownloads && page.EnableScanNewDownloads);

                settings.AddOrUpdate(NotificationType.ScanNewDownloads, s =>
                {
                    // One second in the past makes the reminder already due when the notifier is
                    // launched below.
                    s.NextDisplayTime = DateTime.UtcNow.AddSeconds(-1);
                    return s;
                });
                notifier.LaunchNotifier();
                Assert.NotNull(test.Resolve<INotificationsManager>().GetLatestNotification(NotificationType.ScanNewDownloads));
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", home);
            }
        }
    }
}
