/*
 * Queues analytics events and reads them back in pages, every database step in its own short-lived
 * context. SQLite and save failures are logged and turned into false or an unsuccessful page.
 * GetAllPaged is an iterator, so no query runs until the caller enumerates it.
 */
using System.Linq.Expressions;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using PelvaZo.Services.Metrics;

namespace PelvaZo.Data.Repositories
{
    public class AmplitudeRepository : IAmplitudeRepository
    {
        private readonly IDbContextFactory<AppDbContext> _dbContextFactory;
        private readonly ILogger _logger;

        public AmplitudeRepository(IDbContextFactory<AppDbContext> dbContextFactory, ILoggerFactory loggerFactory)
        {
            _dbContextFactory = dbContextFactory;
            _logger = loggerFactory.CreateLogger<AmplitudeRepository>();
        }

        public bool Add(AmplitudeEvent amplitudeEvent) => Try(ctx =>
        {
            ctx.AmplitudeEvents.Add(amplitudeEvent);
            ctx.SaveChanges();
        });

        /// <summary>
        /// Pages over the ids that matched when paging began, oldest first, so events the caller
        /// removes between pages shift nothing.
        /// </summary>
        public IEnumerable<(bool Success, List<AmplitudeEvent> Result)> GetAllPaged(int pageSize, Expression<Func<AmplitudeEvent, bool>> predicate)
        {
            // Only the matching ids are read first, oldest first; if that query fails ids stays
            // null and one failed empty page is yielded.
            List<Guid> ids = null;
            Try(ctx => ids = ctx.AmplitudeEvents.Where(predicate).OrderBy(e => e.Timestamp).Select(e => e.ID).ToList());
            if (ids == null)
            {
                yield return (false, new List<AmplitudeEvent>());
                yield break;
            }

            // For 250 ids and pageSize 100 the pages hold 100, 100 and 50; no ids means no pages,
            // and a pageSize below 1 makes Chunk throw.
            foreach (Guid[] page in ids.Chunk(pageSize))
            {
                List<AmplitudeEvent> events = null;
                // The id filter gives no order, so each page is sorted again; events removed since
                // the ids were read are simply absent from the page.
                Try(ctx => events = ctx.AmplitudeEvents.Where(e => page.Contains(e.ID)).OrderBy(e => e.Timestamp).AsNoTracking().ToList());
                yield return (events != null, events ?? new List<AmplitudeEvent>());
            }
        }

        /// <summary>
        /// A null predicate deletes every row; the deleted count is dropped.
        /// </summary>
        public bool RemoveAll(Expression<Func<AmplitudeEvent, bool>> predicate) =>
            Try(ctx => ctx.ExecuteDelete(predicate == null ? ctx.AmplitudeEvents : ctx.AmplitudeEvents.Where(predicate)));

        private bool Try(Action<AppDbContext> action)
        {
            try
            {
                using AppDbContext ctx = _dbContextFactory.CreateDbContext();
                action(ctx);
                return true;
            }
            catch (Exception ex) when (ex is SqliteException or DbUpdateException)
            {
                _logger.LogWarning(ex, "Analytics events could not be stored, read or removed");
                return false;
            }
        }
    }
}
