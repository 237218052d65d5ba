using System.IO;
using System.Reflection;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Metrics;

namespace PelvaZo.Data
{
    /// <summary>
    /// The program's SQLite database: notifications and their settings, UI and telemetry settings,
    /// setting overrides, one-time configuration marks, Browser Guard counts, advisor history, the
    /// stored settings models and the queued analytics events.
    /// </summary>
    public class AppDbContext : DbContext
    {
        public const string DatabasePathVariable = "PELVAZO_DB_PATH";
        private const string DatabaseFileName = "PelvaZo.db";

        public AppDbContext(DbContextOptions<AppDbContext> options) : base(options)
        {
        }

        public DbSet<RawNotification> Notifications { get; set; }
        public DbSet<NotificationCenterData> NotificationCenterData { get; set; }
        public DbSet<NotificationSettings> NotificationSettings { get; set; }
        public DbSet<UiSettings> UiSettings { get; set; }
        public DbSet<TelemetrySettings> TelemetrySettings { get; set; }
        public DbSet<OverridableSettings> OverridableSettings { get; set; }
        public DbSet<ControllerConfigurationState> ControllerConfigurationStates { get; set; }
        public DbSet<BrowserGuardDetectionCount> BrowserGuardDetections { get; set; }
        public DbSet<AdvisorHistory> AdvisorHistory { get; set; }
        public DbSet<SettingsDocument> SettingsDocuments { get; set; }
        public DbSet<AmplitudeEvent> AmplitudeEvents { get; set; }

        /// <summary>
        /// The file named by PELVAZO_DB_PATH, or PelvaZo\PelvaZo.db under the local application data
        /// folder.
        /// </summary>
        public static string GetDatabasePath()
        {
            string configured = Environment.GetEnvironmentVariable(DatabasePathVariable);
            return !string.IsNullOrWhiteSpace(configured)
                ? Path.GetFullPath(configured)
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PelvaZo", DatabaseFileName);
        }

        /// <summary>
        /// Options for a context on the given file (default GetDatabasePath), creating its folder. A
        /// pass phrase needs an SQLite build with encryption.
        /// </summary>
        public static DbContextOptions<AppDbContext> CreateOptions(string databasePath = null, string passPhrase = "")
        {
            databasePath ??= GetDatabasePath();
            string folder = Path.GetDirectoryName(databasePath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            var connection = new SqliteConnectionStringBuilder { DataSource = databasePath };
            if (!string.IsNullOrEmpty(passPhrase))
            {
                connection.Password = passPhrase;
            }

            return new DbContextOptionsBuilder<AppDbContext>().UseSqlite(connection.ToString()).Options;
        }

        /// <summary>
        /// Deletes the database file and its journal files, so the next start creates it afresh.
        /// </summary>
        public static void DeleteDatabase(ILogger logger, string databasePath = null)
        {
            databasePath ??= GetDatabasePath();
            SqliteConnection.ClearAllPools();
            foreach (string path in new[] { databasePath, databasePath + "-wal", databasePath + "-shm", databasePath + "-journal" })
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                    logger?.LogInformation("Deleted database file {Path}", path);
                }
            }
        }

        /// <summary>
        /// Applies the migrations the database lacks. With no migrations in the program the schema
        /// is created, and rebuilt empty when a table is missing. False when that fails, for example
        /// on a corrupt file.
        /// </summary>
        public bool ApplyPendingMigrations()
        {
            try
            {
                if (Database.GetMigrations().Any())
                {
                    Database.Migrate();
                    return true;
                }

                Database.EnsureCreated();
                var tables = Database.SqlQueryRaw<string>("SELECT name AS Value FROM sqlite_master WHERE type = 'table'").ToList();
                if (!Model.GetEntityTypes().Select(e => e.GetTableName()).Where(n => n != null).All(tables.Contains))
                {
                    Database.EnsureDeleted();
                    Database.EnsureCreated();
                }

                return true;
            }
            catch (Exception ex) when (ex is SqliteException or InvalidOperationException or DbUpdateException or IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the rows the query selects in one statement and returns how many went.
        /// </summary>
        public int ExecuteDelete<T>(IQueryable<T> query) => query.ExecuteDelete();

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            // Every concrete notification is stored in one table, told apart by a discriminator.
            MapEntity(modelBuilder, typeof(RawNotification));
            var notificationTypes = LoadableTypes(typeof(RawNotification).Assembly)
                .Where(t => t.IsClass && !t.IsAbstract && typeof(RawNotification).IsAssignableFrom(t));
            foreach (var type in notificationTypes)
            {
                MapEntity(modelBuilder, type);
            }

            foreach (var type in new[] { typeof(NotificationCenterData), typeof(NotificationSettings), typeof(UiSettings) })
            {
                MapEntity(modelBuilder, type);
            }

            modelBuilder.Entity<AmplitudeEvent>(entity =>
            {
                entity.OwnsOne(e => e.EventProperties, b => b.ToJson());
                entity.OwnsOne(e => e.UserProperties, b => b.ToJson());
            });

            modelBuilder.Entity<TelemetrySettings>().HasData(new TelemetrySettings
            {
                Id = 1,
                BatchTimerIntervalMinutes = 30,
                StoredEventMaxAgeDays = 30,
                RequestMaxBatchCount = 100
            });
        }

        /// <summary>
        /// Maps a class whose shape this context does not own: properties EF cannot store as
        /// columns are left out, and a root class without an Id gets a generated one.
        /// </summary>
        private static void MapEntity(ModelBuilder modelBuilder, Type type)
        {
            var entity = modelBuilder.Entity(type);
            var flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            foreach (var property in type.GetProperties(flags).Where(p => p.GetIndexParameters().Length == 0 && !IsColumnType(p.PropertyType)))
            {
                entity.Ignore(property.Name);
            }

            bool isRoot = type.BaseType == null || type.BaseType == typeof(object);
            bool hasKey = type.GetProperties().Any(p =>
                string.Equals(p.Name, "Id", StringComparison.OrdinalIgnoreCase) || string.Equals(p.Name, type.Name + "Id", StringComparison.OrdinalIgnoreCase));
            if (isRoot && !hasKey)
            {
                entity.Property<int>("Id");
                entity.HasKey("Id");
            }
        }

        // Types that need WPF or Windows Forms do not load where those are missing (tests); they
        // are never notifications.
        internal static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }

        private static bool IsColumnType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                   || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(byte[])
                   || type == typeof(DateOnly) || type == typeof(TimeOnly);
        }
    }
}
