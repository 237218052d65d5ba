// Stands in for the maker's Draberia.UI.Controls assembly (not to be had here): a small working
// replacement written from the program's callers.
using System;
using Sentry;

namespace Draberia.UI.TrayNotification.Extensions
{
    public static class SentrySdkExtensions
    {
        /// <summary>
        /// Environment variable that holds the crash-report DSN; without it no report leaves the
        /// machine.
        /// </summary>
        public const string DsnVariable = "PELVAZO_SENTRY_DSN";

        /// <summary>
        /// (Re)starts crash reporting. A release set-up reports as "production"; verbose logging or
        /// the beta channel report as "beta".
        /// </summary>
        public static void SetupCrashHandler(bool isRelease)
        {
            var dsn = Environment.GetEnvironmentVariable(DsnVariable);
            if (string.IsNullOrWhiteSpace(dsn))
                return;

            SentrySdk.Init(options =>
            {
                options.Dsn = dsn;
                options.Environment = isRelease ? "production" : "beta";
                options.AutoSessionTracking = true;
            });
        }
    }
}
