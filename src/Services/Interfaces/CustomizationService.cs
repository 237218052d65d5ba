/*
 * Reads the customizations file once, in the constructor, and groups its entries by module. If the
 * file is missing or its JSON is bad, a warning is logged and an empty set is used, so every
 * module gets no customizations. Later calls only read the stored lookup.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using PelvaZo.Services.Enums;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>
    /// The customizations of this installation, read once from Resources\customizations.json beside
    /// the program: a list of { "Module": ..., "Customization": ... } entries named as the enums.
    /// </summary>
    public class CustomizationService : ICustomizationService
    {
        /// <summary>
        /// Built from AppContext.BaseDirectory, so it does not depend on the current working
        /// directory.
        /// </summary>
        public static readonly string CustomizationsFile = Path.Combine(AppContext.BaseDirectory, "Resources", "customizations.json");

        private readonly ILookup<CustomizableModule, CustomizationType> _customizations;

        public CustomizationService(ILoggerFactory loggerFactory)
        {
            var entries = new List<Entry>();
            try
            {
                // With JsonStringEnumConverter, Module and Customization can be written as enum
                // names.
                var options = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };
                // A file holding only null deserializes to null, and ?? keeps the empty list.
                entries = JsonSerializer.Deserialize<List<Entry>>(File.ReadAllText(CustomizationsFile), options) ?? entries;
            }
            catch (Exception ex) when (ex is IOException or JsonException)
            {
                // A missing file throws FileNotFoundException, which is an IOException, so it ends
                // here. Only IO and JSON errors are caught; others still escape the constructor.
                loggerFactory.CreateLogger<CustomizationService>().LogWarning(ex, "No customizations read from {File}", CustomizationsFile);
            }

            // Duplicates stay. For example, entries (M, X), (M, X), (M, Y) give M the list [X, X,
            // Y].
            _customizations = entries.ToLookup(e => e.Module, e => e.Customization);
        }

        /// <summary>
        /// A module with no entries gives an empty list rather than an exception, and each call
        /// returns a new list.
        /// </summary>
        public IReadOnlyList<CustomizationType> GetCustomizations(CustomizableModule module) => _customizations[module].ToList();

        private sealed record Entry(CustomizableModule Module, CustomizationType Customization);
    }
}
