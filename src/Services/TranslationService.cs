/*
 * Each language file is read on first lookup and cached for the life of the process under its
 * code, compared without case. A lookup tries the current language, then en-US. Since nothing
 * clears the cache, a file that was missing or failed to parse stays empty until restart.
 */
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace PelvaZo.Services
{
    /// <summary>
    /// UI strings read from Resources/Strings/strings.{code}.xml beside the program. A key missing
    /// from the current language falls back to English; an unknown key gives null.
    /// </summary>
    public static class TranslationService
    {
        private const string DefaultLanguageCode = "en-US";

        private const string FilePattern = "strings.*.xml";
        private static readonly string StringsFolder = Path.Combine(AppContext.BaseDirectory, "Resources", "Strings");
        private static readonly Dictionary<string, Dictionary<string, string>> Loaded = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Read and written without a lock; the cache alone is locked.
        /// </summary>
        private static string _languageCode = DefaultLanguageCode;

        public static string LanguageCode
        {
            get => _languageCode;
            // Null or blank goes back to en-US; " de-AT " is stored as "de-AT".
            set => _languageCode = string.IsNullOrWhiteSpace(value) ? DefaultLanguageCode : value.Trim();
        }

        /// <summary>
        /// Pads every string by about a third, to check layouts against longer languages.
        /// </summary>
        public static bool WidenStrings { get; set; }

        public static string GetValue(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            // When the current language is en-US, the second lookup just repeats the cached miss.
            string value = Find(LanguageCode, key) ?? Find(DefaultLanguageCode, key);
            // The padding is a third of the length, at least one tilde: "Scan" (4) gives "Scan ~",
            // "Settings" (8) gives "Settings ~~", and "OK" (2) also gets one.
            return value != null && WidenStrings ? value + " " + new string('~', Math.Max(1, value.Length / 3)) : value;
        }

        public static IEnumerable<string> GetAvailableTranslationFiles()
        {
            // Sorted without case, so Load's fallback always picks the same file; a missing folder
            // gives an empty list.
            return Directory.Exists(StringsFolder)
                ? Directory.EnumerateFiles(StringsFolder, FilePattern).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList()
                : Enumerable.Empty<string>();
        }

        /// <summary>
        /// The language attribute of the file's root element, or null when the file cannot be read.
        /// </summary>
        public static string GetLanguageName(string langFile)
        {
            try
            {
                using var reader = XmlReader.Create(langFile);
                // MoveToContent skips the declaration, comments and whitespace; a root without the
                // attribute also gives null.
                return reader.MoveToContent() == XmlNodeType.Element ? reader.GetAttribute("language") : null;
            }
            catch (Exception ex) when (ex is IOException or XmlException or UnauthorizedAccessException or ArgumentException)
            {
                return null;
            }
        }

        private static string Find(string languageCode, string key)
        {
            // Held across the file read so two threads never load the same language twice; other
            // lookups wait meanwhile.
            lock (Loaded)
            {
                if (!Loaded.TryGetValue(languageCode, out var strings))
                {
                    strings = Load(languageCode);
                    // Empty results are cached too, so a missing language is not searched for
                    // again on every lookup.
                    Loaded[languageCode] = strings;
                }

                return strings.TryGetValue(key, out var value) ? value : null;
            }
        }

        /// <summary>
        /// Tries the exact code first, then the neutral language (de for de-AT).
        /// </summary>
        private static Dictionary<string, string> Load(string languageCode)
        {
            var strings = new Dictionary<string, string>(StringComparer.Ordinal);
            string path = Path.Combine(StringsFolder, $"strings.{languageCode}.xml");
            if (!File.Exists(path))
            {
                // "de-AT" gives "de", which matches strings.de.xml or strings.de-DE.xml, whichever
                // sorts first; a code without a dash gives itself.
                string neutral = languageCode.Split('-')[0];
                path = GetAvailableTranslationFiles().FirstOrDefault(f =>
                    Path.GetFileName(f).StartsWith($"strings.{neutral}.", StringComparison.OrdinalIgnoreCase)
                    || Path.GetFileName(f).StartsWith($"strings.{neutral}-", StringComparison.OrdinalIgnoreCase));
            }

            // No exact file and no file of the neutral language.
            if (path == null)
            {
                return strings;
            }

            try
            {
                foreach (var element in XDocument.Load(path).Root?.Elements("string") ?? Enumerable.Empty<XElement>())
                {
                    // A missing attribute casts to null and the element is skipped.
                    string key = (string)element.Attribute("key");
                    if (!string.IsNullOrEmpty(key))
                    {
                        // With a duplicate key, the later element wins; Value joins all the
                        // element's text.
                        strings[key] = element.Value;
                    }
                }
            }
            catch (Exception ex) when (ex is IOException or XmlException or UnauthorizedAccessException)
            {
                // A file that breaks partway yields no strings at all, so every key of that
                // language falls back to English rather than a mix.
                strings.Clear();
            }

            return strings;
        }
    }
}
