/*
 * Tests the data services through TestContainer instances, each of which can be given the database
 * path of another so that both work on the same data. Settings written by one container are read
 * by a second one, and read-marking of notifications is checked both in what the manager stores
 * and in what it publishes to UI-thread subscribers. The day and range queries are traced against
 * a notification stamped one day back, and the buy URL is parsed back with HttpUtility to check
 * each query parameter.
 */
using System.Web;
using PelvaZo.Data.Extensions;
using PelvaZo.Enums;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Notifications;
using Xunit;

namespace PelvaZo.Tests
{
    public class DataServicesTests
    {
        [Fact]
        public void SettingsValueSurvivesANewContainerOnTheSameDatabase()
        {
            using var first = new TestContainer();
            first.Container.EnsureDatabaseCreated();
            // Writes 7 through the first container; the second container, opened on the same
            // database file, must read that 7 back.
            first.Resolve<IMBSettings>().AddOrUpdate<ScanSettings>(s => s.ScanReminderInterval = 7);

            using var second = new TestContainer(databasePath: first.DatabasePath);
            var settings = second.Resolve<IMBSettings>();
            Assert.Equal(7, settings.GetModel<ScanSettings>().ScanReminderInterval);
            // A setting never written must still come back as true, which is what the second
            // container reads for it.
            Assert.True(settings.GetModel<NotificationsSettings>().MarketingNotifications);
        }

        [Fact]
        public void MarkingReadIsStoredAndTold()
        {
            // xunit sets a context of its own; with none, UI-thread subscribers are called at once.
            SynchronizationContext.SetSynchronizationContext(null);
            using var container = new TestContainer();
            container.Container.EnsureDatabaseCreated();
            var manager = container.Resolve<INotificationsManager>();
            var read = new List<string>();
            var allRead = 0;
            // With the filter always true and n => n.ID as the selector, read collects the ID of
            // every notification marked as read.
            manager.SubscribeOnUiThread(ItemChangeType.Read, read.Add, n => n.ID, _ => true);
            manager.SubscribeOnUiThread(BulkChangeType.MarkedAsReadAll, () => allRead++);
            var first = new ExploitBlockedNotification("ExploitBlockedNotification", new ExploitBlockNotificationDetails());
            var second = new ExploitBlockedNotification("ExploitBlockedNotification", new ExploitBlockNotificationDetails());
            manager.Add(first);
            manager.Add(second);
            manager.Add(new ScanReminderNotification("ScanReminderNotification"));

            manager.MarkAsRead(first.ID);
            // An unknown ID must not throw or raise an event, since read must hold only first.ID
            // afterwards.
            manager.MarkAsRead("unknown");

            Assert.Equal(new[] { first.ID }, read);
            var listed = manager.GetNotificationCenterNotifications().ToList();
            // The scan reminder is not expected in the notification-center list, and the two
            // exploit notifications come back in reverse order of adding.
            Assert.Equal(new[] { second.ID, first.ID }, listed.Select(n => n.ID));
            Assert.Equal(new[] { false, true }, listed.Select(n => n.IsRead));

            manager.MarkAllAsRead();
            // MarkAllAsRead must publish exactly one bulk event, not one per notification.
            Assert.Equal(1, allRead);
            Assert.All(manager.GetNotificationCenterNotifications(), n => Assert.True(n.IsRead));
        }

        [Fact]
        public void DayRangesFollowTheNotificationsTime()
        {
            using var container = new TestContainer();
            container.Container.EnsureDatabaseCreated();
            var manager = container.Resolve<INotificationsManager>();
            var now = DateTime.UtcNow;
            var yesterday = now.AddDays(-1);
            manager.Add(new ScanReminderNotification("ScanReminderNotification") { TimeStamp = yesterday });

            Assert.False(manager.AnyNotificationsToday(NotificationType.ScanReminder));
            // A range from yesterday's date to the same date still finds a notification stamped,
            // say, 14:30 that day, so the end day counts as a whole day.
            Assert.True(manager.AnyNotificationsBetweenDays(NotificationType.ScanReminder, yesterday.Date, yesterday.Date));
            Assert.False(manager.AnyNotificationsBetweenDays(NotificationType.ScanReminder, now.Date, now.Date.AddDays(1)));
            // The notification type filters too: no Scan notification exists, even though the day
            // range covers yesterday.
            Assert.False(manager.AnyNotificationsBetweenDays(NotificationType.Scan, yesterday.Date, now.Date));
            Assert.True(manager.AnyNotificationsInRange(NotificationType.ScanReminder, yesterday.AddMinutes(-1), yesterday.AddMinutes(1)));
            // The exact-time range starts one minute after the stamp, so it must miss it.
            Assert.False(manager.AnyNotificationsInRange(NotificationType.ScanReminder, yesterday.AddMinutes(1), now));

            manager.Add(new ScanReminderNotification("ScanReminderNotification"));
            Assert.True(manager.AnyNotificationsToday(NotificationType.ScanReminder));
        }

        [Fact]
        public void CartUrlCarriesTheCampaignTheInstallationAndTheCallersParameters()
        {
            using var container = new TestContainer();
            var cart = container.Resolve<ICartUrlService>();
            string productCode = container.Resolve<IMBAMService>().ProductCode;
            string token = container.Resolve<ILicenseService>().InstallationToken;

            // The value "a b&c" holds a space and an ampersand; it must be escaped in the URL and
            // come back intact from ParseQueryString.
            var url = new Uri(cart.BuildBuyAppUrl("mb5-header-buynow", new Dictionary<string, string> { { "x-exp", "a b&c" } }));
            var query = HttpUtility.ParseQueryString(url.Query);

            Assert.Equal("store.shop.example", url.Host);
            Assert.Equal("mb5-header-buynow", query["utm_campaign"]);
            Assert.Equal("a b&c", query["x-exp"]);
            // An empty or missing product code must leave x-prodcode out of the query entirely.
            Assert.Equal(string.IsNullOrEmpty(productCode) ? null : productCode, query["x-prodcode"]);
            // The installation token goes out encrypted, and only when the licence has one.
            Assert.Equal(string.IsNullOrEmpty(token), query["x-token"] == null);
            // The token sent must differ from the raw token; when there is none, the comparison is
            // against the empty string.
            Assert.NotEqual(token ?? string.Empty, query["x-token"]);
        }
    }
}
