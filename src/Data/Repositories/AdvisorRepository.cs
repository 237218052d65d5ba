/*
 * Stores and prunes security advisor history, each call in its own short-lived database context;
 * SQLite and save failures are logged and returned as false instead of thrown.
 */
using System.Linq.Expressions;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace PelvaZo.Data.Repositories
{
    public class AdvisorRepository : IAdvisorRepository
    {
        private readonly IDbContextFactory<AppDbContext> _dbContextFactory;
        private readonly ILogger _logger;

        public AdvisorRepository(IDbContextFactory<AppDbContext> dbContextFactory, ILoggerFactory loggerFactory)
        {
            _dbContextFactory = dbContextFactory;
            _logger = loggerFactory.CreateLogger<AdvisorRepository>();
        }

        /// <summary>
        /// The entry is tracked only by this call's context, which is disposed right after saving.
        /// </summary>
        public bool Add(AdvisorHistory entry) => Try(ctx =>
        {
            ctx.AdvisorHistory.Add(entry);
            ctx.SaveChanges();
        });

        /// <summary>
        /// Deletes matching rows in the database without loading them; the count is dropped, so
        /// true can mean nothing matched.
        /// </summary>
        public bool RemoveAll(Expression<Func<AdvisorHistory, bool>> predicate) => Try(ctx => ctx.ExecuteDelete(ctx.AdvisorHistory.Where(predicate)));

        private bool Try(Action<AppDbContext> action)
        {
            // Exceptions of any other type reach the caller unlogged.
            try
            {
                using AppDbContext ctx = _dbContextFactory.CreateDbContext();
                action(ctx);
                return true;
            }
            catch (Exception ex) when (ex is SqliteException or DbUpdateException)
            {
                _logger.LogWarning(ex, "Security advisor history could not be stored or pruned");
                return false;
            }
        }
    }
}
