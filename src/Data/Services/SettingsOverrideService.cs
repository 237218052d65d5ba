/*
 * Reads setting overrides from the OverridableSettings table, where each row keeps its value as
 * text alongside its own Enabled flag. Each getter opens a short-lived context, takes the first
 * row of its OverrideSetting type and parses the text into the typed value. A missing row or
 * unparsable text yields a disabled entry instead of an exception, so callers can check Enabled
 * before trusting Value.
 */
using PelvaZo.Services.Dto;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

namespace PelvaZo.Data.Services
{
    /// <summary>
    /// Data Service implementation of <see cref="ISettingsOverrideService"/>. Provides
    /// an interface to the db to retrieve settings override values.
    /// </summary>
    public class SettingsOverrideService : ISettingsOverrideService
    {
        /// <summary>
        /// Each getter creates and disposes its own context from this factory.
        /// </summary>
        private readonly IDbContextFactory<AppDbContext> _dbContextFactory;

        /// <summary>
        /// Instantiates a new instance of <see cref="SettingsOverrideService"/>
        /// </summary>
        /// <param name="dbContextFactory"></param>
        public SettingsOverrideService(IDbContextFactory<AppDbContext> dbContextFactory)
        {
            _dbContextFactory = dbContextFactory;
        }

        /// <inheritdoc />
        public SettingsOverrideEntry<bool> GetSystemIdle()
        {
            using AppDbContext ctx = _dbContextFactory.CreateDbContext();
            OverridableSettings entry = ctx.OverridableSettings.FirstOrDefault(item => item.Type == OverrideSetting.SystemIdle);

            // bool.TryParse accepts only "true" or "false", ignoring case; text such as "1" falls
            // through to the disabled default.
            if (entry == null || !bool.TryParse(entry.Value, out bool isOverridden))
            {
                return new SettingsOverrideEntry<bool>
                {
                    Enabled = false,
                    Value = false
                };
            }

            // Enabled comes from the row, not from parsing, so a row flagged disabled still
            // reports its parsed Value.
            return new SettingsOverrideEntry<bool>
            {
                Enabled = entry.Enabled,
                Value = isOverridden
            };
        }

        /// <inheritdoc />
        public SettingsOverrideEntry<FeatureStatus> GetScanNewDownloads()
        {
            using AppDbContext ctx = _dbContextFactory.CreateDbContext();
            OverridableSettings entry = ctx.OverridableSettings.FirstOrDefault(item => item.Type == OverrideSetting.ScanNewDownloads);

            // This Enum.TryParse overload matches member names case-sensitively and also accepts
            // numeric text.
            if (entry == null || !Enum.TryParse(entry.Value, out FeatureStatus featureStatus))
            {
                // default here is the FeatureStatus value whose underlying number is zero.
                return new SettingsOverrideEntry<FeatureStatus>
                {
                    Enabled = false,
                    Value = default
                };
            }

            return new SettingsOverrideEntry<FeatureStatus>
            {
                Enabled = entry.Enabled,
                Value = featureStatus
            };
        }
    }
}
