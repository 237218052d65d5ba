/*
 * Stores the main window's position, size, maximized state and device name in the first UiSettings
 * row, and reads them back. A read yields a layout only when every field is present, so a partly
 * filled row counts as no saved layout.
 */
using PelvaZo.Core.Interfaces;
using PelvaZo.Core.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

namespace PelvaZo.Data.Services
{
    public class WindowLayoutService : IWindowLayoutService
    {
        private readonly IDbContextFactory<AppDbContext> _dbContextFactory;

        public WindowLayoutService(IDbContextFactory<AppDbContext> dbContextFactory)
        {
            _dbContextFactory = dbContextFactory;
        }

        /// <inheritdoc />
        public WindowLayout? GetCurrentWindowLayout()
        {
            using AppDbContext dbContext = _dbContextFactory.CreateDbContext();
            PelvaZo.Services.Dto.UiSettings uiSettings = dbContext.UiSettings.FirstOrDefault();
            // The null-conditional covers an empty table; e.g. a row with sizes set but a null
            // WindowTop, or an empty DeviceName, returns null.
            if (uiSettings?.WindowMaximized != null
                && uiSettings.WindowTop != null
                && uiSettings.WindowLeft != null
                && uiSettings.WindowWidth != null
                && uiSettings.WindowHeight != null
                && !string.IsNullOrEmpty(uiSettings.DeviceName))
            {
                return new WindowLayout
                {
                    Top = uiSettings.WindowTop.Value,
                    Left = uiSettings.WindowLeft.Value,
                    Width = uiSettings.WindowWidth.Value,
                    Height = uiSettings.WindowHeight.Value,
                    Maximized = uiSettings.WindowMaximized.Value,
                    DeviceName = uiSettings.DeviceName,
                };
            }

            return null;
        }

        /// <inheritdoc />
        public void SetCurrentWindowLayout(WindowLayout windowLayout)
        {
            using AppDbContext dbContext = _dbContextFactory.CreateDbContext();

            // With no row yet, a fresh UiSettings is built and then saved through the same Update
            // call below.
            var uiSettings = dbContext.UiSettings.FirstOrDefault() ?? new PelvaZo.Services.Dto.UiSettings();
            // Every layout field is overwritten, so the stored row always matches the last layout
            // passed in.
            uiSettings.WindowMaximized = windowLayout.Maximized;
            uiSettings.WindowTop = windowLayout.Top;
            uiSettings.WindowLeft = windowLayout.Left;
            uiSettings.WindowWidth = windowLayout.Width;
            uiSettings.WindowHeight = windowLayout.Height;
            uiSettings.DeviceName = windowLayout.DeviceName;

            dbContext.Update(uiSettings);
            dbContext.SaveChanges();
        }
    }
}
