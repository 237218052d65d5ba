using Draberia.Protection.Interop;

namespace PelvaZo.Services
{
    /// <summary>
    /// What a scan looks at and how it treats what it finds. Custom scans also name their folders.
    /// </summary>
    public class ScanParameters
    {
        private readonly List<string> _customScanPaths = new();

        public _ScanType ScanType { get; set; }
        public bool ScanMemory { get; set; }
        public bool ScanStartup { get; set; }
        public bool ScanRegistry { get; set; }
        public bool ScanArchives { get; set; }
        public bool ScanRootkit { get; set; }
        public bool ScanExtra { get; set; }
        public _PupPumHandling PupHandling { get; set; }
        public _PupPumHandling PumHandling { get; set; }
        public bool AutoClean { get; set; }
        public bool AutoRestart { get; set; }

        /// <summary>
        /// Adds a folder once; a path that differs only in case or a trailing separator is the same
        /// folder.
        /// </summary>
        public void AddCustomScanPath(string folderPath)
        {
            if (string.IsNullOrWhiteSpace(folderPath))
            {
                return;
            }

            string normalized = Normalize(folderPath);
            if (!_customScanPaths.Any(p => string.Equals(Normalize(p), normalized, StringComparison.OrdinalIgnoreCase)))
            {
                _customScanPaths.Add(folderPath);
            }
        }

        public List<string> GetCustomScanPaths() => new(_customScanPaths);

        public void ClearCustomScanPaths() => _customScanPaths.Clear();

        // A drive root keeps its separator, so "C:\" stays "C:\".
        private static string Normalize(string path)
        {
            string trimmed = path.Trim().TrimEnd('\\', '/');
            return trimmed.EndsWith(':') || trimmed.Length == 0 ? path.Trim() : trimmed;
        }
    }
}
