/*
 * Reads and writes settings models as JSON rows of AppDbContext.SettingsDocuments, each through
 * its own short-lived context. GetModel returns defaults for a missing row, missing JSON or a
 * database error. AddOrUpdate does its read, change and save under a lock, so two updates through
 * this instance cannot overwrite each other's changes.
 */
using System.Text.Json;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using PelvaZo.Data;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>
    /// Each settings model is one JSON document in the database, keyed by the model's type name.
    /// </summary>
    public class MBSettings : IMBSettings
    {
        private readonly IDbContextFactory<AppDbContext> _dbContextFactory;
        private readonly ILogger _logger;
        private readonly object _lock = new();

        public MBSettings(IDbContextFactory<AppDbContext> dbContextFactory, ILoggerFactory loggerFactory)
        {
            _dbContextFactory = dbContextFactory;
            _logger = loggerFactory.CreateLogger<MBSettings>();
        }

        public T GetModel<T>() where T : class, new()
        {
            try
            {
                using AppDbContext ctx = _dbContextFactory.CreateDbContext();
                // AsNoTracking because the document is only read and the context is discarded
                // right after.
                return Read<T>(ctx.SettingsDocuments.AsNoTracking().FirstOrDefault(d => d.Id == typeof(T).FullName));
            }
            catch (SqliteException ex)
            {
                // App reads ApplicationSettings before the database is created on first start.
                _logger.LogWarning(ex, "Settings {Model} could not be read; using its defaults", typeof(T).Name);
                return new T();
            }
        }

        public void AddOrUpdate<T>(Action<T> update) where T : class, new()
        {
            lock (_lock)
            {
                using AppDbContext ctx = _dbContextFactory.CreateDbContext();
                // Unlike in GetModel, a SqliteException here reaches the caller.
                SettingsDocument document = ctx.SettingsDocuments.Find(typeof(T).FullName);
                T model = Read<T>(document);
                update(model);
                if (document == null)
                {
                    // The first update of a model creates its row, starting from new T() with the
                    // update applied.
                    document = new SettingsDocument { Id = typeof(T).FullName };
                    ctx.SettingsDocuments.Add(document);
                }

                document.Json = JsonSerializer.Serialize(model);
                ctx.SaveChanges();
            }
        }

        private static T Read<T>(SettingsDocument document) where T : class, new()
        {
            // A JSON body of null deserializes to null, so it also yields new T().
            return document?.Json == null ? new T() : JsonSerializer.Deserialize<T>(document.Json) ?? new T();
        }
    }
}
