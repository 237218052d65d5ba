/*
 * Checks that a notification added just before the notification centre opens is grouped under
 * Today, whether the local zone is 14 hours ahead of UTC or 12 hours behind. It changes TZ for
 * each zone, clears the cached zone data and reads the group from a fresh view model. The original
 * TZ is restored afterwards.
 */
using System.Threading;
using PelvaZo.Data.Extensions;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Notifications;
using PelvaZo.ViewModels.Notifications;
using Prism.Regions;
using Xunit;

namespace PelvaZo.Tests
{
    public class NotificationCentreTests
    {
        [Fact]
        public void ANotificationMadeAMomentAgoIsInTodayAtAnyOffsetFromUtc()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            using var test = new TestContainer();
            test.Container.EnsureDatabaseCreated();
            test.Resolve<INotificationsManager>().Add(new ExploitBlockedNotification("ExploitBlockedNotification", new ExploitBlockNotificationDetails { AppDisplayName = "Word" }));
            var tz = Environment.GetEnvironmentVariable("TZ");
            try
            {
                // On Linux the local zone comes from TZ: the farthest zones on either side of UTC.
                foreach (var zone in new[] { "Etc/GMT-14", "Etc/GMT+12" })
                {
                    Environment.SetEnvironmentVariable("TZ", zone);
                    // TimeZoneInfo caches the local zone; clearing the cache makes it read TZ
                    // again.
                    TimeZoneInfo.ClearCachedData();
                    // Resolved again for each zone, then navigated to, so the grouping is computed
                    // under the zone just set.
                    var centre = test.Resolve<NotificationsViewModel>();
                    centre.OnNavigatedTo(new NavigationContext(null, "NotificationsView"));
                    Assert.Equal(TranslationService.GetValue("Today"), Assert.Single(centre.Notifications).NotificationGroup);
                }
            }
            finally
            {
                // Restored even if an assertion fails, so later tests run in the machine's own
                // zone.
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
