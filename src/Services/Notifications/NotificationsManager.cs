/*
 * Keeps notifications through INotificationsService for single items, and queries AppDbContext
 * directly for the centre's bulk reads, updates and deletes. Every change is announced by Raise to
 * the subscriptions registered for that exact enum value, whether an ItemChangeType or a
 * BulkChangeType. Raise copies the matching subscriptions under a lock and calls them outside it,
 * so a handler may subscribe or dispose without deadlocking. Build the manager on the UI thread:
 * the synchronization context is captured once, at construction.
 */
using System.Threading;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using PelvaZo.Data;
using PelvaZo.Enums;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Interfaces;

namespace PelvaZo.Services.Notifications
{
    /// <summary>
    /// Stores notifications through INotificationsService and tells subscribers: Add raises Create,
    /// Added and InsertedOrModified, MarkAsRead raises Read, Remove raises Removed. UI-thread
    /// subscribers get their calls posted to the synchronization context of the constructing thread.
    /// </summary>
    public class NotificationsManager : INotificationsManager
    {
        // The protection events, which the notification centre lists, marks read and deletes.
        private static readonly NotificationType[] NotificationCenterTypes =
        {
            NotificationType.ExploitBlocked, NotificationType.MalwareBlocked, NotificationType.PupBlocked, NotificationType.PumBlocked,
            NotificationType.ArwBlocked, NotificationType.ArwStopped, NotificationType.WebsiteBlocked, NotificationType.PupBlockLimitExceeded
        };

        private readonly INotificationsService _notificationsService;
        private readonly IDbContextFactory<AppDbContext> _dbContextFactory;
        private readonly ILogger _logger;
        /// <summary>
        /// Null when the constructing thread has no synchronization context; UI-thread subscribers
        /// are then called inline on whichever thread raised the change.
        /// </summary>
        private readonly SynchronizationContext _uiContext = SynchronizationContext.Current;
        /// <summary>
        /// Guarded by locking the list itself, here and in Subscription.Dispose.
        /// </summary>
        private readonly List<Subscription> _subscriptions = new();

        public NotificationsManager(INotificationsService notificationsService, IDbContextFactory<AppDbContext> dbContextFactory, ILoggerFactory loggerFactory)
        {
            _notificationsService = notificationsService;
            _dbContextFactory = dbContextFactory;
            _logger = loggerFactory.CreateLogger<NotificationsManager>();
        }

        public bool AreNotificationsViewed
        {
            get => _notificationsService.AreNotificationsViewed;
            set => _notificationsService.AreNotificationsViewed = value;
        }

        public void Add(IRawNotification notification)
        {
            // Stores first, so a handler that reads back finds the notification; Create
            // subscribers are then reached before Added, and Added before InsertedOrModified.
            _notificationsService.Add(notification);
            Raise(ItemChangeType.Create, notification);
            Raise(ItemChangeType.Added, notification);
            Raise(ItemChangeType.InsertedOrModified, notification);
        }

        public void MarkAsRead(string id)
        {
            // A null result from the service raises nothing.
            IRawNotification notification = _notificationsService.MarkAsRead(id);
            if (notification != null)
            {
                Raise(ItemChangeType.Read, notification);
            }
        }

        public void MarkAllAsRead()
        {
            using (AppDbContext ctx = _dbContextFactory.CreateDbContext())
            {
                // ExecuteUpdate sends one UPDATE without loading rows. Only unread centre types
                // change, and subscribers get no per-item Read, only the single bulk event below.
                NotificationCenter(ctx).Where(n => !n.IsRead).ExecuteUpdate(s => s.SetProperty(n => n.IsRead, true));
            }

            // Bulk events carry no notification; their handlers ignore the argument.
            Raise(BulkChangeType.MarkedAsReadAll, null);
        }

        public void Remove(string id)
        {
            IRawNotification notification = _notificationsService.Remove(id);
            if (notification != null)
            {
                Raise(ItemChangeType.Removed, notification);
            }
        }

        /// <summary>
        /// Deletes what the centre lists; the other notifications stay, since the notifiers' day-range
        /// checks rest on them.
        /// </summary>
        public void RemoveAll()
        {
            using (AppDbContext ctx = _dbContextFactory.CreateDbContext())
            {
                ctx.ExecuteDelete(NotificationCenter(ctx));
            }

            // One DeletedAll event stands for all removed rows; no Removed event is raised per
            // item.
            Raise(BulkChangeType.DeletedAll, null);
        }

        public IRawNotification GetLatestNotification(NotificationType type) => _notificationsService.GetLatestNotification(type);

        /// <summary>
        /// Newest first.
        /// </summary>
        public IEnumerable<IRawNotification> GetNotificationCenterNotifications()
        {
            using AppDbContext ctx = _dbContextFactory.CreateDbContext();
            // ToList runs the query before the using declaration disposes the context; a lazy
            // query returned instead would fail on enumeration. AsNoTracking keeps the results out
            // of the change tracker.
            return NotificationCenter(ctx).OrderByDescending(n => n.TimeStamp).AsNoTracking().ToList();
        }

        public bool AnyNotificationsToday(NotificationType type) => _notificationsService.AnyNotificationsToday(type);

        public bool AnyNotificationsBetweenDays(NotificationType type, DateTime startDay, DateTime endDay) =>
            _notificationsService.AnyNotificationsBetweenDays(type, startDay, endDay);

        public bool AnyNotificationsInRange(NotificationType type, DateTime start, DateTime end) =>
            _notificationsService.AnyNotificationsInRange(type, start, end);

        public IDisposable Subscribe<T>(ItemChangeType changeType, Action<T> callback, Func<IRawNotification, T> selector, Func<IRawNotification, bool> filter) =>
            AddSubscription(changeType, false, n =>
            {
                // A null filter lets every notification through. The selector runs only for those
                // that pass, and anything it or the callback throws is caught and logged by
                // Invoke.
                if (filter?.Invoke(n) ?? true)
                {
                    callback(selector(n));
                }
            });

        /// <summary>
        /// Differs from Subscribe only in asking for the UI thread.
        /// </summary>
        public IDisposable SubscribeOnUiThread<T>(ItemChangeType changeType, Action<T> callback, Func<IRawNotification, T> selector, Func<IRawNotification, bool> filter) =>
            AddSubscription(changeType, true, n =>
            {
                if (filter?.Invoke(n) ?? true)
                {
                    callback(selector(n));
                }
            });

        /// <summary>
        /// Registered under the BulkChangeType value, so only the matching bulk Raise reaches it.
        /// </summary>
        public IDisposable SubscribeOnUiThread(BulkChangeType changeType, Action callback) => AddSubscription(changeType, true, _ => callback());

        /// <summary>
        /// Entity Framework translates Contains on the static array into an SQL IN list; callers
        /// compose further filters onto this query.
        /// </summary>
        private static IQueryable<RawNotification> NotificationCenter(AppDbContext ctx) =>
            ctx.Notifications.Where(n => NotificationCenterTypes.Contains(n.NotificationType));

        private Subscription AddSubscription(Enum change, bool onUiThread, Action<IRawNotification> handler)
        {
            var subscription = new Subscription(this, change, onUiThread, handler);
            lock (_subscriptions)
            {
                _subscriptions.Add(subscription);
            }

            return subscription;
        }

        private void Raise(Enum change, IRawNotification notification)
        {
            Subscription[] targets;
            lock (_subscriptions)
            {
                // Enum.Equals also compares the enum type, so an ItemChangeType and a
                // BulkChangeType with the same numeric value never match. The array snapshot lets
                // handlers change _subscriptions while it is iterated.
                targets = _subscriptions.Where(s => s.Change.Equals(change)).ToArray();
            }

            foreach (Subscription subscription in targets)
            {
                if (subscription.OnUiThread && _uiContext != null)
                {
                    // Post returns at once and the handler runs later on the UI thread, so Raise
                    // does not wait for UI subscribers.
                    _uiContext.Post(_ => Invoke(subscription, notification), null);
                }
                else
                {
                    Invoke(subscription, notification);
                }
            }
        }

        // A subscriber's failure is logged, so the others and the caller that changed the
        // notification go on.
        private void Invoke(Subscription subscription, IRawNotification notification)
        {
            // Catches a subscription disposed after the snapshot was taken or while its posted
            // call was queued.
            if (subscription.Disposed)
            {
                return;
            }

            try
            {
                subscription.Handler(notification);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "A notification subscriber for {Change} failed", subscription.Change);
            }
        }

        private sealed class Subscription : IDisposable
        {
            private readonly NotificationsManager _owner;

            public Subscription(NotificationsManager owner, Enum change, bool onUiThread, Action<IRawNotification> handler)
            {
                _owner = owner;
                Change = change;
                OnUiThread = onUiThread;
                Handler = handler;
            }

            public Enum Change { get; }
            public bool OnUiThread { get; }
            public Action<IRawNotification> Handler { get; }
            public bool Disposed { get; private set; }

            public void Dispose()
            {
                // Set before removal, so a call already posted to the UI thread is skipped when it
                // runs.
                Disposed = true;
                lock (_owner._subscriptions)
                {
                    _owner._subscriptions.Remove(this);
                }
            }
        }
    }
}
