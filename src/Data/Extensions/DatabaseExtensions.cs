using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Prism.Ioc;

namespace PelvaZo.Data.Extensions
{
    public static class DatabaseExtensions
    {
        /// <summary>
        /// Creates the database and its schema on first start. A file that cannot take the schema,
        /// for example a corrupt one, is deleted and created again empty.
        /// </summary>
        public static void EnsureDatabaseCreated(this IContainerProvider container)
        {
            var factory = container.Resolve<IDbContextFactory<AppDbContext>>();
            using (var context = factory.CreateDbContext())
            {
                if (context.ApplyPendingMigrations())
                {
                    return;
                }

                container.Resolve<ILoggerFactory>().CreateLogger(nameof(DatabaseExtensions))
                    .LogWarning("The database could not be opened or updated; it is created again");
                context.Database.EnsureDeleted();
            }

            using var fresh = factory.CreateDbContext();
            if (!fresh.ApplyPendingMigrations())
            {
                throw new InvalidOperationException("The application database could not be created.");
            }
        }
    }
}
