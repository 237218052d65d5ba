using PelvaZo.Services.Dto;
using PelvaZo.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

namespace PelvaZo.Data.Services
{
    /// <summary>
    /// Data Service implementation of <see cref="INotificationsSettingsService"/>. Provides
    /// an interface to the db to retrieve notification settings.
    /// </summary>
    public class NotificationsSettingsService : INotificationsSettingsService
    {
        private readonly IDbContextFactory<AppDbContext> _dbContextFactory;
        private readonly ILicenseService _licenseService;

        /// <summary>
        /// Instantiates a new instance of <see cref="NotificationsSettingsService"/>
        /// </summary>
        /// <param name="licenseService">Instance of the license service to check if Premium features are enabled/disabled.</param>
        /// <param name="dbContextFactory"></param>
        public NotificationsSettingsService(
            ILicenseService licenseService,
            IDbContextFactory<AppDbContext> dbContextFactory
            )
        {
            _licenseService = licenseService;
            _dbContextFactory = dbContextFactory;
        }

        /// <summary>
        /// Gets <see cref="NotificationSettings"/> from the db given a <see cref="NotificationType"/>
        /// </summary>
        /// <param name="notificationType"></param>
        /// <returns>Instance of <see cref="NotificationSettings"/> or null if not found.</returns>

        public NotificationSettings GetSettings(NotificationType notificationType)
        {
            using var ctx = _dbContextFactory.CreateDbContext();
            return ctx.NotificationSettings.FirstOrDefault(x => x.NotificationType == notificationType);
        }

        /// <summary>
        /// Updates/Adds a <see cref="NotificationSettings"/> into the db, within a given context.
        /// </summary>
        /// <param name="notificationType">The type of notification to update settings for.</param>
        /// <param name="update">The methods for updating settings.</param>
        public void AddOrUpdate(NotificationType notificationType, Func<NotificationSettings, NotificationSettings?> update)
        {
            using var ctx = _dbContextFactory.CreateDbContext();
            var settings = ctx.NotificationSettings.FirstOrDefault(x => x.NotificationType == notificationType);
            // The update callback gets null when no row exists, and must return the entity to add
            // or update.
            ctx.Update(update(settings));
            ctx.SaveChanges();
        }

        /// <summary>
        /// Configures/updates local application <see cref="NotificationSettings"/> for 24.x->25.x upgrade.
        /// Must be called after ViewModels are initialized.
        /// </summary>
        public void Configure()
        {
            ConfigureSettingsForScanNewDownloads();

            // Can be extended to handle other <see cref="NotificationType"/>
            // as needed for enforcing default notification settings for 24.x->25.x upgrade.
        }

        /// <summary>
        /// Configures persisted settings for Scan New Downloads in the Notifications Settings Table.
        /// NOTE: Configures the default upsell notification to NOT be scheduled/shown for premium customers.
        /// DO NOT CHANGE THIS UNLESS THERE IS A GOOD REASON!
        /// </summary>
        private void ConfigureSettingsForScanNewDownloads()
        {
            using var ctx = _dbContextFactory.CreateDbContext();

            // Check if notification type for Scan New Downloads exists in the db
            if (ctx.NotificationSettings.Any(x => x.NotificationType == NotificationType.UpsellScanNewDownload))
            {
                // Early exit as settings for this notification exists in db. 
                // Only change settings as part of user preference.
                return;
            }

            //Else, save the default (in-code) settings into the db.

            // Use default time interval and end date 
            var timeInterval = TimeSpan.FromDays(7);
            // Both values are 7 days. The first display comes one interval after configuration.
            // For example, configured at noon on day 0, it is next shown at noon on day 7.
            var endDate = DateTime.UtcNow.AddDays(7);


            // Create a fresh instance of <see cref="NotificationSettings"/>
            // First checking if premium is licensed
            var scanNewDownloadsSetting = new NotificationSettings()
            {
                Enabled = !_licenseService.HasPremiumFeatures,
                Interval = timeInterval,
                NextDisplayTime = endDate,
                NotificationType = NotificationType.UpsellScanNewDownload
            };

            ctx.Add(scanNewDownloadsSetting);
            ctx.SaveChanges();
        }
    }
}
