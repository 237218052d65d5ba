using PelvaZo.Core;
using PelvaZo.Data.Extensions;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using Draberia.Protection.Interop;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;

namespace PelvaZo.Data.Services
{
    /// <summary>
    /// Implementation of <see cref="IDefaultSettingsConfigurationService"/> that configures
    /// specific features during initialization for 24.x->25.x upgrade.
    /// </summary>
    public class DefaultSettingsConfigurationService : IDefaultSettingsConfigurationService
    {
        private readonly IRTPService _rtpService;
        private readonly ICleanService _cleanService;
        private readonly IScannerController _scannerController;
        private readonly ILicenseService _licenseService;
        private readonly IPoliciesService _policiesService;
        private readonly IMBSettings _mbSettings;
        private readonly IDbContextFactory<AppDbContext> _dbContextFactory;
        private readonly ILogger<DefaultSettingsConfigurationService> _logger;
        private readonly object _locker = new object(); // Lock for configuration access (if value changes to get around race conditions)

        /// <summary>
        /// DefaultSettingsConfigurationService Constructor
        /// </summary>
        /// <param name="dbContextFactory">Instance of the dbContextFactory used to create database contexts.</param>
        /// <param name="licenseService">Instance of the license service to check if Premium features are enabled/disabled.</param>
        /// <param name="rtpService">Instance of the RTP service to access persisted settings.</param>
        /// <param name="cleanService">Instance of the Clean service to access persisted settings.</param>
        /// <param name="scannerController">Instance of the Scanner controller to access persisted settings.</param>
        /// <param name="loggerFactory">Instance of a logger used for debugging messages</param>
        /// <param name="policiesService">Instance of the policies service to access persisted settings.</param>
        /// <param name="mbSettings">To access MB Settings</param>
        public DefaultSettingsConfigurationService(
            IDbContextFactory<AppDbContext> dbContextFactory,
            ILicenseService licenseService,
            IRTPService rtpService,
            ICleanService cleanService,
            IScannerController scannerController,
            ILoggerFactory loggerFactory,
            IPoliciesService policiesService,
            IMBSettings mbSettings
        )
        {
            _dbContextFactory = dbContextFactory;
            _licenseService = licenseService;
            _rtpService = rtpService;
            _cleanService = cleanService;
            _scannerController = scannerController;
            _policiesService = policiesService;
            _mbSettings = mbSettings;
            _logger = loggerFactory.CreateLogger<DefaultSettingsConfigurationService>();

            // Subscribe to this only when license premium status changes
            _licenseService.LicenseStatePremiumChanged += _ =>
            {
                // Runs the whole configuration pass again when premium status changes, so the
                // Clean row for the new license state gets its own one-time setup.
                Configure();
            };
            _scannerController.ScheduledScanAdded += (scanId) =>
            {
                // A newly added scheduled scan gets the same default-frequency fix, even after the
                // Scanner configuration row is marked initialized.
                UpdateIfDefaultScheduledScan(scanId);
            };
        }


        /// <summary>
        /// Configure 24.x default settings and behavior for specific features.
        /// NOTE: Must be called after ViewModels are initialized.
        /// </summary>
        public void Configure()
        {
            // Serializes the passes, because the license event can call Configure on another
            // thread while a pass is already running.
            lock (_locker)
            {
                ConfigureCleanService();
                ConfigureScannerController();
                ConfigurePoliciesService();
                ConfigureMBSettings();
            }
        }

        private void ConfigureCleanService()
        {
            using AppDbContext dbContext = _dbContextFactory.CreateDbContext();
            bool isLicensed = _licenseService.HasPremiumFeatures;
            // Clean state is stored separately for licensed and unlicensed, so each license state
            // is configured once on its own.
            ControllerConfigurationState configuration = Find(dbContext, ControllerConfigurationType.Clean, isLicensed);

            if (configuration != null && configuration.Initialized)
            {
                return;
            }

            // What we want to enforce our defaults
            bool autoClean = _rtpService.AutoClean;
            // Mass unquarantine follows the real-time protection auto-clean value at the moment of
            // configuration. Later changes to AutoClean are not copied over.
            _cleanService.EnableMassUnquarantine = autoClean;

            configuration.Initialized = true;
            dbContext.Update(configuration);
            dbContext.SaveChanges();
            _logger.LogDebug($"Configured [{configuration.Type}] to [{autoClean}]");
        }

        private void ConfigureScannerController()
        {
            using AppDbContext dbContext = _dbContextFactory.CreateDbContext();
            // Scanner state is always looked up under the unlicensed key, so there is one row
            // whatever the license.
            ControllerConfigurationState configuration = Find(dbContext, ControllerConfigurationType.Scanner, false);

            // It's either already configured, or we have no scheduled scans. Update the scheduled scans when they are added.
            var scheduledScanIds = _scannerController.GetScheduledScanIDs();
            if ((configuration != null && configuration.Initialized) || scheduledScanIds == null)
            {
                return;
            }

            foreach (var id in scheduledScanIds)
            {
                // The row is marked initialized only when a default scan was found and updated. If
                // none is default, the next pass checks again.
                if (UpdateIfDefaultScheduledScan(id))
                {
                    configuration.Initialized = true;
                    dbContext.Update(configuration);
                    dbContext.SaveChanges();
                }
            }
        }
        private void ConfigurePoliciesService()
        {
            // 25.x was launched with an invalid CloseNotifyTimeout value. This code detects the invlaid value and resolves it to the default.
            uint[] timeoutValues = { 0, 3000, 10000, 30000, 120000, 180000 };
            try
            {
                var originalCloseNotifyTimeoutValue = _policiesService.CloseNotifyTimeout;
                // Any value outside the allowed set is replaced. Values already in the set, 0
                // included, are left alone.
                if (!timeoutValues.Contains(originalCloseNotifyTimeoutValue))
                {
                    // Index 4 is 120000.
                    _policiesService.CloseNotifyTimeout = timeoutValues[4];
                }
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed so the remaining configuration steps still
                // run.
                _logger.LogError(e, "Exception thrown while accessing policies controller. Unable to determine value for CloseNotifyTimeout.");
            }
        }

        private bool UpdateIfDefaultScheduledScan(string scanId)
        {
            var originalScan = _scannerController.GetScheduledScan(scanId);
            var originalScanParams = _scannerController.GetScheduledScanParams(scanId);

            // Only the default scan is changed. User-created scans keep their frequency.
            if (!originalScan.IsDefaultScan)
            {
                return false;
            }

            originalScan.Frequency = _ScheduleFrequency.SCHEDULE_FREQUENCY_DAILY;
            _scannerController.UpdateScheduledScan(scanId, originalScan, originalScanParams);
            _logger.LogDebug($"Configured frequency to [{_ScheduleFrequency.SCHEDULE_FREQUENCY_DAILY}] for scanId [{scanId}]");
            return true;
        }

        private void ConfigureMBSettings()
        {
            using AppDbContext dbContext = _dbContextFactory.CreateDbContext();
            ControllerConfigurationState configuration = Find(dbContext, ControllerConfigurationType.MBSettings, false);
            if (configuration != null && configuration.Initialized)
            {
                return;
            }

            string mb4SettingsJson = _policiesService.LoadClientData(CommonStrings.MB4SettingsClientID);

            // Skipped when there is no stored client data. The row is still marked initialized
            // below, so this check never runs again.
            if (!string.IsNullOrEmpty(mb4SettingsJson)) // there are some mb4 settings
            {
                bool containsShowPromotionalNotifications = mb4SettingsJson.Contains("ShowPromotionalNotifications");
                bool marketingNotifications = _mbSettings.GetModel<NotificationsSettings>().MarketingNotifications;

                // Marketing is off, and the stored data has no ShowPromotionalNotifications key,
                // so the user never chose it. The false value is treated as a bad migration and
                // set back to true.
                if (!containsShowPromotionalNotifications && !marketingNotifications) // this can only mean one thing
                {
                    // configure it
                    _mbSettings.AddOrUpdate<NotificationsSettings>((notificationSettings) => { notificationSettings.MarketingNotifications = true; });
                    _logger.LogDebug("Invalid setting migration detected, resetting MarketingNotifications setting to True.");
                }
            }

            configuration.Initialized = true;
            dbContext.Update(configuration);
            dbContext.SaveChanges();
            _logger.LogDebug($"Configured [{configuration.Type}] to [{configuration}]");
        }

        /// <summary>
        /// Finds the configuration state by specific type and licensed state.
        /// </summary>
        /// <param name="dbContext"></param>
        /// <param name="type"></param>
        /// <param name="isLicensed"></param>
        /// <returns>the first instance of found or new instance of ControllerConfigurationState.</returns>
        private ControllerConfigurationState Find(AppDbContext dbContext, ControllerConfigurationType type, bool isLicensed)
        {
            try
            {
                // SingleOrDefault throws when more than one row matches, which the catch handles.
                // If no row matches, an unsaved new entity is returned, and the caller's Update
                // call inserts it.
                return dbContext.ControllerConfigurationStates.SingleOrDefault(x => x.IsLicensed == isLicensed && x.Type == type)
                ?? new ControllerConfigurationState
                {
                    IsLicensed = isLicensed,
                    Type = type
                };

            }
            catch (InvalidOperationException e)
            {
                _logger.LogWarning(e, $"Multiple entries found for configuration type [{type}] with license activated [{isLicensed}]");
                // Keeps one matching row and deletes the rest. With no OrderBy, which row survives
                // is not defined.
                dbContext.ExecuteDelete(dbContext.ControllerConfigurationStates.Where(x => x.IsLicensed == isLicensed && x.Type == type).Skip(1));
                // Returned as already initialized, so after removing duplicates the caller skips
                // its one-time changes for this pass.
                return new ControllerConfigurationState
                {
                    IsLicensed = isLicensed,
                    Type = type,
                    Initialized = true
                };
            }
        }
    }
}
