// Stands in for the protection engine's scanner controller: scan settings, scan exclusions and
// scheduled scans (a plain stand-in that keeps them in the engine store).
using Draberia.Protection.Interop;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Models;

namespace PelvaZo.Engine
{
    public class ScannerController : IScannerController
    {
        private readonly object _lock = new();
        private readonly EngineStore _store;
        private readonly Kept _state;
        private readonly List<ScanExclusionDetails> _exclusions;
        private readonly Dictionary<string, (ScheduledScan Schedule, ScanParameters Parameters)> _scheduledScans = new();

        /// <summary>Reads back what the engine kept; a fresh install carries the default daily threat scan.</summary>
        public ScannerController(EngineStore store)
        {
            _store = store;
            _state = store.Load<Kept>(nameof(ScannerController));
            _exclusions = _state.Exclusions;
            if (_state.ScheduledScans == null)
            {
                var schedule = new ScanSchedule { StartTime = DateTime.Today.AddHours(12), Frequency = _ScheduleFrequency.SCHEDULE_FREQUENCY_DAILY };
                Store(Guid.NewGuid().ToString(), schedule, CreateScanParameters(_ScanType.SCAN_TYPE_THREAT), true);
                return;
            }

            foreach (SavedScan saved in _state.ScheduledScans)
            {
                saved.CustomScanPaths.ForEach(saved.Parameters.AddCustomScanPath);
                _scheduledScans[saved.Schedule.Id] = (saved.Schedule, saved.Parameters);
            }
        }

        public event Action<bool> ScanRootkitChanged;
        public event Action<bool> ScanArchivesChanged;
        public event Action<bool> EnableShurikenOptionChanged;
        public event Action<_ScanPriority> ScanPriorityChanged;
        public event Action<_PupPumHandling> PUPHandlingChanged;
        public event Action<_PupPumHandling> PUMHandlingChanged;
        public event Action<ScanExclusionDetails> ScanExclusionAdded;
        public event Action<ScanExclusionDetails> ScanExclusionUpdated;
        public event Action<ScanExclusionDetails> ScanExclusionRemoved;
        public event Action ScanExclusionsCleared;
        public event Action<string> ScheduledScanAdded;

        public bool ScanRootkit { get => _state.ScanRootkit; set => Set(ref _state.ScanRootkit, value, ScanRootkitChanged); }
        public bool ScanArchives { get => _state.ScanArchives; set => Set(ref _state.ScanArchives, value, ScanArchivesChanged); }
        public bool EnableShuriken { get => _state.EnableShuriken; set => Set(ref _state.EnableShuriken, value, EnableShurikenOptionChanged); }
        public _ScanPriority ScanPriority { get => _state.ScanPriority; set => Set(ref _state.ScanPriority, value, ScanPriorityChanged); }
        public _PupPumHandling PupHandling { get => _state.PupHandling; set => Set(ref _state.PupHandling, value, PUPHandlingChanged); }
        public _PupPumHandling PumHandling { get => _state.PumHandling; set => Set(ref _state.PumHandling, value, PUMHandlingChanged); }

        public DateTime? GetLastScanTime() => GetLastScanTimeUtc()?.ToLocalTime();

        public DateTime? GetLastScanTimeUtc()
        {
            lock (_lock)
            {
                return _state.LastScanTimeUtc;
            }
        }

        /// <summary>A scan of this type with the current settings: memory, startup and registry on.</summary>
        public ScanParameters CreateScanParameters(_ScanType scanType) => new()
        {
            ScanType = scanType,
            ScanMemory = true,
            ScanStartup = true,
            ScanRegistry = true,
            ScanArchives = ScanArchives,
            ScanRootkit = ScanRootkit,
            ScanExtra = EnableShuriken,
            PupHandling = PupHandling,
            PumHandling = PumHandling
        };

        public IEnumerable<ScanExclusionDetails> GetExclusionList()
        {
            lock (_lock)
            {
                return _exclusions.ToList();
            }
        }

        /// <summary>A path that is already excluded takes the new type (ScanExclusionUpdated).</summary>
        public void AddScanExclusion(_ScanExclusionType type, string path)
        {
            ScanExclusionDetails exclusion;
            bool isNew;
            lock (_lock)
            {
                exclusion = _exclusions.FirstOrDefault(e => string.Equals(e.Path, path, StringComparison.OrdinalIgnoreCase));
                isNew = exclusion == null;
                if (!isNew && exclusion.ExclusionType == type)
                {
                    return;
                }

                if (isNew)
                {
                    exclusion = new ScanExclusionDetails { ID = Guid.NewGuid().ToString(), Path = path };
                    _exclusions.Add(exclusion);
                }

                exclusion.ExclusionType = type;
                Save();
            }

            (isNew ? ScanExclusionAdded : ScanExclusionUpdated)?.Invoke(exclusion);
        }

        public void RemoveScanExclusion(string id)
        {
            ScanExclusionDetails exclusion;
            lock (_lock)
            {
                exclusion = _exclusions.FirstOrDefault(e => e.ID == id);
                if (exclusion == null)
                {
                    return;
                }

                _exclusions.Remove(exclusion);
                Save();
            }

            ScanExclusionRemoved?.Invoke(exclusion);
        }

        public void ClearScanExclusions()
        {
            lock (_lock)
            {
                _exclusions.Clear();
                Save();
            }

            ScanExclusionsCleared?.Invoke();
        }

        public string[] GetScheduledScanIDs()
        {
            lock (_lock)
            {
                return _scheduledScans.Count == 0 ? null : _scheduledScans.Keys.ToArray();
            }
        }

        public ScheduledScan GetScheduledScan(string scanId)
        {
            lock (_lock)
            {
                return _scheduledScans.TryGetValue(scanId, out var scan) ? ToScheduledScan(scanId, scan.Schedule, scan.Parameters.ScanType, scan.Schedule.IsDefaultScan) : null;
            }
        }

        public ScanParameters GetScheduledScanParams(string scanId)
        {
            lock (_lock)
            {
                return _scheduledScans.TryGetValue(scanId, out var scan) ? Copy(scan.Parameters) : null;
            }
        }

        public void AddScheduledScan(ScanSchedule scanSchedule, ScanParameters scanParameters)
        {
            string id = Guid.NewGuid().ToString();
            Store(id, scanSchedule, scanParameters, false);
            ScheduledScanAdded?.Invoke(id);
        }

        public void UpdateScheduledScan(string scanId, ScanSchedule scanSchedule, ScanParameters scanParameters)
        {
            lock (_lock)
            {
                if (_scheduledScans.TryGetValue(scanId, out var scan))
                {
                    Store(scanId, scanSchedule, scanParameters, scan.Schedule.IsDefaultScan);
                }
            }
        }

        /// <summary>Called by the scan service when a scan ends.</summary>
        internal void RecordScan(DateTime timeUtc)
        {
            lock (_lock)
            {
                _state.LastScanTimeUtc = timeUtc;
                Save();
            }
        }

        // Copies in and out, so a caller's later edits to its objects do not change what is stored.
        private void Store(string id, ScanSchedule schedule, ScanParameters parameters, bool isDefault)
        {
            lock (_lock)
            {
                _scheduledScans[id] = (ToScheduledScan(id, schedule, parameters.ScanType, isDefault), Copy(parameters));
                Save();
            }
        }

        private static ScheduledScan ToScheduledScan(string id, ScanSchedule schedule, _ScanType scanType, bool isDefault) => new()
        {
            Id = id,
            ScanType = scanType,
            IsDefaultScan = isDefault,
            StartTime = schedule.StartTime,
            Frequency = schedule.Frequency,
            Recurrence = schedule.Recurrence,
            RecoveryEnabled = schedule.RecoveryEnabled,
            CheckForUpdates = schedule.CheckForUpdates,
            CheckLicenseState = schedule.CheckLicenseState,
            SmartScanFlags = schedule.SmartScanFlags
        };

        private static ScanParameters Copy(ScanParameters parameters)
        {
            var copy = new ScanParameters
            {
                ScanType = parameters.ScanType,
                ScanMemory = parameters.ScanMemory,
                ScanStartup = parameters.ScanStartup,
                ScanRegistry = parameters.ScanRegistry,
                ScanArchives = parameters.ScanArchives,
                ScanRootkit = parameters.ScanRootkit,
                ScanExtra = parameters.ScanExtra,
                PupHandling = parameters.PupHandling,
                PumHandling = parameters.PumHandling,
                AutoClean = parameters.AutoClean,
                AutoRestart = parameters.AutoRestart
            };
            parameters.GetCustomScanPaths().ForEach(copy.AddCustomScanPath);
            return copy;
        }

        private void Set<T>(ref T field, T value, Action<T> changed)
        {
            lock (_lock)
            {
                if (EqualityComparer<T>.Default.Equals(field, value))
                {
                    return;
                }

                field = value;
                Save();
            }

            changed?.Invoke(value);
        }

        // Called under the lock. The custom paths of a scan's parameters are saved beside them.
        private void Save()
        {
            _state.ScheduledScans = _scheduledScans.Values.Select(s => new SavedScan { Schedule = s.Schedule, Parameters = s.Parameters, CustomScanPaths = s.Parameters.GetCustomScanPaths() }).ToList();
            _store.Save(nameof(ScannerController), _state);
        }

        /// <summary>What the engine keeps, with the defaults of a fresh install (no schedules saved yet).</summary>
        private class Kept
        {
            public List<ScanExclusionDetails> Exclusions = new();
            public List<SavedScan> ScheduledScans;
            public bool ScanRootkit;
            public bool ScanArchives = true;
            public bool EnableShuriken = true;
            public _ScanPriority ScanPriority = _ScanPriority.NORMAL;
            public _PupPumHandling PupHandling = _PupPumHandling.OPTION_QUARANTINE;
            public _PupPumHandling PumHandling = _PupPumHandling.OPTION_QUARANTINE;
            public DateTime? LastScanTimeUtc;
        }

        private class SavedScan
        {
            public ScheduledScan Schedule;
            public ScanParameters Parameters;
            public List<string> CustomScanPaths = new();
        }
    }
}
