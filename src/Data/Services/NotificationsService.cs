using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace PelvaZo.Data.Services
{
    /// <summary>
    /// Implementation of <see cref="INotificationsService" />, sqlite service for notifications
    /// </summary>
    public class NotificationsService : INotificationsService
    {
        private readonly IDbContextFactory<AppDbContext> _dbContextFactory;
        /// <summary>
        /// Cache of the viewed flag; null until first read or write.
        /// </summary>
        private bool? _areNotificationsViewed;

        public NotificationsService(IDbContextFactory<AppDbContext> dbContextFactory)
        {
            _dbContextFactory = dbContextFactory;
        }

        /// <summary>
        /// Adds a raw instance of a <see cref="IRawNotification"/> to the database.
        /// </summary>
        /// <param name="rawNotification"></param>
        public void Add(IRawNotification rawNotification)
        {
            using AppDbContext ctx = _dbContextFactory.CreateDbContext();
            ctx.Add(rawNotification);
            ctx.SaveChanges();
        }

        /// <summary>
        /// Mark an existing notification as 'read'.
        /// </summary>
        /// <param name="id">Id of the notification to mark as read.</param>
        /// <returns>the updated <see cref="IRawNotification"/> if the id was found.</returns>
        public IRawNotification? MarkAsRead(string id)
        {
            using AppDbContext ctx = _dbContextFactory.CreateDbContext();
            RawNotification notification = ctx.Notifications.Find(id);
            if (notification == null)
            {
                return null;
            }
            notification.IsRead = true;
            ctx.SaveChanges();
            return notification;
        }

        /// <summary>
        /// Removes an existing notification.
        /// </summary>
        /// <param name="id">Id of the notification to remove.</param>
        /// <returns>Returns the removed <see cref="IRawNotification"/> if the id was found.</returns>
        public IRawNotification? Remove(string id)
        {
            using AppDbContext ctx = _dbContextFactory.CreateDbContext();
            RawNotification notification = ctx.Notifications.Find(id);
            if (notification == null)
            {
                return null;
            }
            ctx.Remove(notification);
            ctx.SaveChanges();

            return notification;
        }

        /// <summary>
        /// Purges the entire database. 
        /// NOTE: USE WITH CAUTION
        /// </summary>
        public void RemoveAll()
        {
            using AppDbContext dbContext = _dbContextFactory.CreateDbContext();
            dbContext.ExecuteDelete(dbContext.Notifications);
        }

        /// <summary>
        /// Checks if any notifications exist in the database with a given <see cref="NotificationType"/>
        /// that was created today.
        /// </summary>
        /// <param name="type"></param>
        /// <returns><see cref="bool"/> value indicating if one or more exist.</returns>
        public bool AnyNotificationsToday(NotificationType type)
        {
            // Compared against the UTC date, so "today" follows UTC midnight, not local time.
            var today = DateTime.UtcNow.Date;
            using var ctx = _dbContextFactory.CreateDbContext();
            return ctx.Notifications.Any(n => n.NotificationType.Equals(type) && n.TimeStamp.Date == today);
        }

        public bool AnyNotificationsBetweenDays(NotificationType type, DateTime startDay, DateTime endDay)
        {
            using var ctx = _dbContextFactory.CreateDbContext();
            // Filters on the client after loading every notification. The dates are compared with
            // startDay and endDay as given, so callers should pass midnight values. Any time on
            // endDay still makes that day count.
            foreach (RawNotification notification in ctx.Notifications)
            {
                if ((notification.NotificationType == type) && (notification.TimeStamp.Date >= startDay) && (notification.TimeStamp.Date <= endDay))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if any notifications exist in the database with a given <see cref="NotificationType"/>
        /// </summary>
        /// <param name="type"></param>
        /// <returns><see cref="bool"/> value indicating if one or more exist.</returns>
        public bool AnyNotificationsInRange(NotificationType type, DateTime start, DateTime end)
        {
            using var ctx = _dbContextFactory.CreateDbContext();
            // Both ends are inclusive and compared to the exact timestamp.
            return ctx.Notifications.Any(x => x.NotificationType == type && x.TimeStamp >= start && x.TimeStamp <= end);
        }

        /// <summary>
        /// Gets all <see cref="IRawNotification"/> objects.
        /// </summary>
        /// <param name="filter">An optional <see cref="Expression"/> to filter the data</param>
        /// <returns>An <see cref="IEnumerable{IRawNotification}"/> that represents all found sqlite item as selected.</returns>
        public IEnumerable<IRawNotification> GetRawNotifications(Expression<Func<IRawNotification, bool>> filter = null)
        {
            using AppDbContext ctx = _dbContextFactory.CreateDbContext();
            if (filter != null)
            {
                // Untracked, materialized lists, so results stay usable after the context is
                // disposed.
                return ctx.Notifications.Where(filter).AsNoTracking().ToList();
            }
            return ctx.Notifications.AsNoTracking().ToList();
        }

        /// <summary>
        /// Gets an instance of the most-recently created notification.
        /// </summary>
        /// <param name="type"></param>
        /// <returns>An <see cref="IRawNotification"/>, or null if the instance isn't found.</returns>
        public IRawNotification? GetLatestNotification(NotificationType type)
        {
            using var ctx = _dbContextFactory.CreateDbContext();
            return ctx.Notifications.OrderByDescending(n => n.TimeStamp).FirstOrDefault(n => n.NotificationType == type);
        }

        /// <summary>
        /// Returns a reference to a specific notification
        /// </summary>
        /// <param name="id"></param>
        /// <returns>returns null if not found</returns>
        public IRawNotification? FindById(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            using AppDbContext ctx = _dbContextFactory.CreateDbContext();
            return ctx.Notifications.Find(id);
        }

        /// <summary>
        /// Gets/Sets if notifications are viewed
        /// </summary>
        public bool AreNotificationsViewed
        {
            get
            {
                if (!_areNotificationsViewed.HasValue)
                {
                    NotificationCenterData settings = GetNotificationCenterData();
                    _areNotificationsViewed = settings.AreNotificationsViewed;
                }

                return _areNotificationsViewed.Value;
            }
            set
            {
                // Writes only when the value changes. Comparing with a null cache counts as a
                // change, so the first set always saves.
                if (value == _areNotificationsViewed)
                {
                    return;
                }

                _areNotificationsViewed = value;
                UpdateNotificationCenterData(value);
            }
        }

        /// <summary>
        /// Gets an instance of <see cref="NotificationCenterData"/> if it exists, 
        /// or creates one if it doesn't and saves it to the database.
        /// </summary>
        /// <returns></returns>
        private NotificationCenterData GetNotificationCenterData()
        {
            using AppDbContext dbContext = _dbContextFactory.CreateDbContext();
            NotificationCenterData settings = dbContext.NotificationCenterData.FirstOrDefault();
            if (settings == null)
            {
                // A new row uses the model's default for AreNotificationsViewed.
                settings = new NotificationCenterData();
                dbContext.Add(settings);
                dbContext.SaveChanges();
            }

            return settings;
        }

        /// <summary>
        /// Updates the attribute that denotes if notifications have been viewed or not.
        /// </summary>
        /// <param name="areNotificationsViewed"></param>
        public void UpdateNotificationCenterData(bool areNotificationsViewed)
        {
            using AppDbContext dbContext = _dbContextFactory.CreateDbContext();
            // Assumes a single row. FirstOrDefault takes the first one and creates one if none
            // exists.
            NotificationCenterData settings = dbContext.NotificationCenterData.FirstOrDefault();
            if (settings == null)
            {
                settings = new NotificationCenterData
                {
                    AreNotificationsViewed = areNotificationsViewed,
                };
                dbContext.Add(settings);
            }
            else
            {
                settings.AreNotificationsViewed = areNotificationsViewed;
            }
            dbContext.SaveChanges();
        }
    }
}
