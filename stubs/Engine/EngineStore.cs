// Stands in for the protection engine's own store of what it keeps for the user (settings,
// exclusions, schedules, protected apps, quarantine and scan history): one file beside the
// database, a JSON section per stand-in, read by each stand-in when it is made and written on
// every change, so it survives a restart.
using System.IO;
using System.Text.Json;
using PelvaZo.Data;

namespace PelvaZo.Engine
{
    public class EngineStore
    {
        public const string FileName = "EngineState.json";
        private static readonly JsonSerializerOptions Options = new() { IncludeFields = true };

        private readonly object _lock = new();
        private readonly string _path = Path.Combine(Path.GetDirectoryName(AppDbContext.GetDatabasePath()), FileName);
        private readonly Dictionary<string, JsonElement> _sections;

        /// <summary>A missing or unreadable file leaves every stand-in at its defaults.</summary>
        public EngineStore()
        {
            try
            {
                _sections = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(_path));
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
            {
            }

            _sections ??= new Dictionary<string, JsonElement>();
        }

        /// <summary>The section as last written, else a new T (the stand-in's defaults).</summary>
        public T Load<T>(string section) where T : new()
        {
            lock (_lock)
            {
                return _sections.TryGetValue(section, out JsonElement saved) ? saved.Deserialize<T>(Options) ?? new T() : new T();
            }
        }

        public void Save<T>(string section, T state)
        {
            lock (_lock)
            {
                _sections[section] = JsonSerializer.SerializeToElement(state, Options);
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllText(_path + ".tmp", JsonSerializer.Serialize(_sections));
                File.Move(_path + ".tmp", _path, true);
            }
        }
    }
}
