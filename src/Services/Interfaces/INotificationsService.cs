/*
 * Keeps raw notifications and lets callers reach them by id or type. Add stores one, while
 * MarkAsRead, Remove and FindById act on a single id. The query methods answer by notification
 * type, by day or time range, or by an expression filter.
 */
using System.Linq.Expressions;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Notifications;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>Storage of the notifications.</summary>
    public interface INotificationsService
    {
        /// <summary>
        /// AreNotificationsViewed is one flag for the whole store, not one per notification.
        /// </summary>
        bool AreNotificationsViewed { get; set; }
        void Add(IRawNotification rawNotification);
        /// <summary>MarkAsRead, Remove and FindById return null when the id is unknown.</summary>
        IRawNotification MarkAsRead(string id);
        IRawNotification Remove(string id);
        void RemoveAll();
        IRawNotification FindById(string id);
        IRawNotification GetLatestNotification(NotificationType type);
        IEnumerable<IRawNotification> GetRawNotifications(Expression<Func<IRawNotification, bool>> filter = null);
        bool AnyNotificationsToday(NotificationType type);
        bool AnyNotificationsBetweenDays(NotificationType type, DateTime startDay, DateTime endDay);
        bool AnyNotificationsInRange(NotificationType type, DateTime start, DateTime end);
    }
}
