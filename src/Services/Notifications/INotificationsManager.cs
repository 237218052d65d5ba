using PelvaZo.Enums;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Notifications;

namespace PelvaZo.Services.Notifications
{
    /// <summary>Stores the notifications and tells subscribers about changes to them.</summary>
    public interface INotificationsManager
    {
        bool AreNotificationsViewed { get; set; }
        void Add(IRawNotification notification);
        void MarkAsRead(string id);
        void MarkAllAsRead();
        void Remove(string id);
        void RemoveAll();
        /// <summary>Null when there is no notification of this type.</summary>
        IRawNotification GetLatestNotification(NotificationType type);
        IEnumerable<IRawNotification> GetNotificationCenterNotifications();
        bool AnyNotificationsToday(NotificationType type);
        bool AnyNotificationsBetweenDays(NotificationType type, DateTime startDay, DateTime endDay);
        bool AnyNotificationsInRange(NotificationType type, DateTime start, DateTime end);
        /// <summary>Calls callback with selector(notification) for each change of this kind that passes filter; disposing the result unsubscribes.</summary>
        IDisposable Subscribe<T>(ItemChangeType changeType, Action<T> callback, Func<IRawNotification, T> selector, Func<IRawNotification, bool> filter);
        /// <summary>As Subscribe, with callback run on the UI thread.</summary>
        IDisposable SubscribeOnUiThread<T>(ItemChangeType changeType, Action<T> callback, Func<IRawNotification, T> selector, Func<IRawNotification, bool> filter);
        IDisposable SubscribeOnUiThread(BulkChangeType changeType, Action callback);
    }
}
