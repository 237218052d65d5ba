using System.Threading;
using PelvaZo.Core.Extensions;
using PelvaZo.Services.Interfaces;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Sentry;

namespace PelvaZo.Data.Services
{
    /// <summary>
    /// Service to hit when working with the application database for anything custom
    /// </summary>
    public class DbIntegrityService : IDbIntegrityService
    {
        private readonly Func<string, AppDbContext> _dbContextFactory;
        private readonly Action<ILogger> _deleteDatabase;
        private readonly ILogger<DbIntegrityService> _logger;
        /// <summary>
        /// A named system mutex, so migration and restore are serialized across processes as well
        /// as threads. It is re-entrant for the owning thread, which lets HandleException call
        /// RestoreDatabase while already holding it.
        /// </summary>
        private readonly Mutex _mutex = new(false, "DraberiaDbIntegrityMonitor");
        private bool _restoreNeeded;

        public DbIntegrityService(ILoggerFactory loggerFactory, Func<string, AppDbContext> dbContextFactory, Action<ILogger> deleteDatabase)
        {
            _dbContextFactory = dbContextFactory;
            _deleteDatabase = deleteDatabase;
            _logger = loggerFactory.CreateLogger<DbIntegrityService>();
        }

        public bool ApplyMigrations()
        {
            try
            {
                _mutex.WaitOne();
                _logger.Info("Attempting to apply migrations to the DB");
                return MigrateDatabase();
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        public bool RestoreDatabase()
        {
            try
            {
                _mutex.WaitOne();
                // Several callers may report the same corruption. Only the first one deletes the
                // database, and the rest return true.
                if (!_restoreNeeded)
                {
                    return true;
                }

                // The flag is cleared before the delete. If the delete throws, the catch sets the
                // flag again so a later call retries.
                _restoreNeeded = false;
                _logger.Info("Attempting to restore the DB");
                _deleteDatabase?.Invoke(_logger);
                return MigrateDatabase();
            }
            catch
            {
                // restore failed, entire app will fail
                _restoreNeeded = true;
                throw;
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        public bool HandleDbException(Exception exception)
        {
            return HandleException(exception, shouldRestore: true);
        }

        public bool HandleSaveChangesException(Exception exception)
        {
            return HandleException(exception, shouldRestore: false);
        }
        
        public void ChangePassword(string oldPhrase, string newPhrase)
        {
            _logger.LogDebug("Updating pass phrase");
            using var dbContext = CreateDbContext(oldPhrase);
            // Single quotes are doubled so the passphrase stays one SQL string literal. For
            // example, a'b becomes 'a''b'. SQLCipher's rekey re-encrypts the database under the
            // new key.
            var sqlCommand = $"PRAGMA rekey = '{newPhrase.Replace("'", "''")}'";
            dbContext.Database.ExecuteSqlRaw(sqlCommand);
            _logger.LogDebug("Pass phrase updated");
        }

        /// <summary>
        /// Given an exception, determine if it's a known error we can handle. If so, take the appropriate action.
        /// Will wait on a mutex.
        /// </summary>
        /// <param name="exception">The database exception</param>
        /// <param name="shouldRestore">true if recovery should be attempted right away, false if migration only</param>
        /// <returns>Returns true if recovery succeeds, false if it fails or an unknown DB exception occurs</returns>
        private bool HandleException(Exception exception, bool shouldRestore)
        {
            try
            {
                _mutex.WaitOne();
                if (shouldRestore && _restoreNeeded)
                {
                    // The DB is marked as corrupt. Attempt restore and return.
                    return RestoreDatabase();
                }

                var sqliteException = GetSqliteException(exception);
                if (sqliteException == null)
                {
                    // exception is not something we expect
                    return false;
                }

                switch ((SqliteErrorCodes)sqliteException.SqliteErrorCode)
                {
                    case SqliteErrorCodes.SQLITE_CORRUPT:
                    case SqliteErrorCodes.SQLITE_NOTADB:
                        _restoreNeeded = true;
                        // Corruption always marks the database for restore. The restore runs now
                        // only on the HandleDbException path, and a save-changes failure just
                        // leaves the flag set.
                        return shouldRestore && RestoreDatabase();
                    // Only a missing table or column is treated as a pending schema change. Any
                    // other generic error returns false.
                    case SqliteErrorCodes.SQLITE_ERROR when IsTableOrColumnMissing(sqliteException):
                        if (MigrateDatabase())
                        {
                            return true;
                        }

                        // migration failed, something is wrong with the DB, restore needed
                        _restoreNeeded = true;
                        return false;
                    default:
                        return false;
                }
            }
            finally
            {
                _mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Applies the migrations using Entity Framework
        /// </summary>
        /// <returns>False if migration failed, else true</returns>
        private bool MigrateDatabase()
        {
            using (var dbContext = CreateDbContext())
            {
                return dbContext.ApplyPendingMigrations();
            }
        }

        private SqliteException? GetSqliteException(Exception exception)
        {
            // EF Core wraps SQLite errors, so the innermost exception is checked as well.
            return exception as SqliteException ?? exception.GetBaseException() as SqliteException;
        }

        private bool IsTableOrColumnMissing(SqliteException exception)
        {
            return exception.SqliteErrorCode == (int)SqliteErrorCodes.SQLITE_ERROR &&
                   (exception.Message.Contains("no such table", StringComparison.InvariantCultureIgnoreCase) ||
                    exception.Message.Contains("has no column named", StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// The empty passphrase default is passed straight to the factory. Its effect depends on
        /// the factory.
        /// </summary>
        private AppDbContext? CreateDbContext(string passPhrase = "")
        {
            return _dbContextFactory?.Invoke(passPhrase);
        }
    }
}
