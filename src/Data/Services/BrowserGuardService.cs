using System;
using System.Xml.Serialization;
using PelvaZo.Services;
using PelvaZo.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

namespace PelvaZo.Data.Services
{
    /// <summary>
    /// Encapsulates Browser Guard.
    /// </summary>
    public class BrowserGuardService : IBrowserGuardService
    {
        private readonly IMWACService _mwacService;
        private readonly IDbContextFactory<AppDbContext> _dbContextFactory;

        public BrowserGuardService(IMWACService mwacService, IDbContextFactory<AppDbContext> dbContextFactory,  ITimerService timerService)
        {
            _mwacService = mwacService;
            _dbContextFactory = dbContextFactory;
            // Prunes old counts once a day. The timer handle is not kept, so it lives as long as
            // the timer service holds it.
            timerService.CreateAutoResetTimer(TimeSpan.FromDays(1), () =>
            {
                RemoveDetectionsCount();
            });
            _mwacService.BrowserGuardDetectionCountUpdated += OnBrowserGuardDetectionCountUpdated;
        }

        
        /// <summary>
        /// retrieves the BrowserGuardDetectionCount aggregate for the past <paramref name="days"/> interval
        /// </summary>
        /// <param name="days">the number of days to look for records</param>
        public BrowserGuardDetectionCount GetDetectionsCount(int days)
        {
            using var dbContext = _dbContextFactory.CreateDbContext();
            var today = DateTime.UtcNow.Date;
            // The cutoff is counted from midnight UTC. For example, days = 7 on the 10th includes
            // records from the 3rd onward, which is today plus 7 full days.
            var threshold = today.AddDays(-days);
            // The sum is done in memory after filtering. If nothing matches, a zeroed
            // BrowserGuardDetectionCount is returned.
            return dbContext.BrowserGuardDetections
                .Where(item => item.TimeStamp >= threshold)
                .AsEnumerable()
                .Aggregate(new BrowserGuardDetectionCount(),
                    (acc, next) => new BrowserGuardDetectionCount
                    {
                        AdsTrackers = acc.AdsTrackers + next.AdsTrackers,
                        Malware = acc.Malware + next.Malware,
                        Scams = acc.Scams + next.Scams,
                        UserBlocks = acc.UserBlocks + next.UserBlocks,
                    });
        }

        /// <summary>
        /// Removes detection counts older than <paramref name="days"/>
        /// </summary>
        /// <param name="days">keep this number of days worth of data, remove the rest</param>
        public int RemoveDetectionsCount(int days = 30)
        {
            using var dbContext = _dbContextFactory.CreateDbContext();
            var today = DateTime.UtcNow.Date;
            // With the default of 30, records dated before midnight UTC 30 days ago are deleted.
            // Returns the number of rows deleted.
            var threshold = today.AddDays(-days).Date;
            return dbContext.ExecuteDelete(dbContext.BrowserGuardDetections
                .Where(x => x.TimeStamp < threshold));
        }

        /// <summary>
        /// Add or update a BrowserGuardDetectionCount item in the database
        /// </summary>
        /// <param name="item">the item to add or update</param>
        private void OnBrowserGuardDetectionCountUpdated(BrowserGuardDetectionCount item)
        {
            using var dbContext = _dbContextFactory.CreateDbContext();
            // Always inserts a new row. Saving the same entity key twice would fail, so updates
            // are not applied in place.
            dbContext.Add(item);
            dbContext.SaveChanges();
        }
    }
}
