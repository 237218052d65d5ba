// Stands in for the protection engine's clean service (a plain stand-in that keeps its quarantine list
// in the engine store): quarantine moves a threat file into the quarantine folder beside the database,
// restore puts it back, delete removes it.
using System.IO;
using Draberia.Protection.Interop;
using PelvaZo.Data;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;

namespace PelvaZo.Engine
{
    public class CleanService : ICleanService
    {
        private readonly object _lock = new();
        private readonly HistoryService _history;
        private readonly EngineStore _store;
        private readonly Kept _state;
        /// <summary>Oldest first.</summary>
        private readonly List<QuarantineItemAddedDetails> _items;
        /// <summary>Threat files that could not be moved: the engine removes them on the next restart.</summary>
        private readonly HashSet<string> _deleteOnReboot = new(StringComparer.OrdinalIgnoreCase);
        private bool _restoring;

        public CleanService(HistoryService history, EngineStore store)
        {
            _history = history;
            _store = store;
            _state = store.Load<Kept>(nameof(CleanService));
            _items = _state.Items;
        }

        public event Action StartupComplete;
        public event Action<CleanStateChangeDetails> CleanStateChanged;
        public event Action<ItemRemediatedDetails> ItemRemediated;
        public event Action<QuarantineItemAddedDetails> QuarantineItemAdded;
        public event Action<QuarantineItemRemovedDetails> QuarantineItemRemoved;
        public event Action<RestoreQuarantineItemsCompleteDetails> RestoreQuarantineItemsComplete;
        public event Action MassUnquarantineComplete;

        public bool EnableMassUnquarantine
        {
            get => _state.EnableMassUnquarantine;
            set
            {
                lock (_lock)
                {
                    if (_state.EnableMassUnquarantine == value) return;
                    _state.EnableMassUnquarantine = value;
                    Save();
                }
            }
        }

        internal static string QuarantineFolder => Path.Combine(Path.GetDirectoryName(AppDbContext.GetDatabasePath()), "Quarantine");

        /// <summary>The stand-in has nothing to do at start-up.</summary>
        public bool IsStartupComplete() => true;

        public bool IsDORRequired()
        {
            lock (_lock)
            {
                return _deleteOnReboot.Count > 0;
            }
        }

        public void QueueClean(_ClientType clientType, string clientName, string reportPath, string[] ignoredTraceIds = null)
        {
            Task.Run(() => Clean(clientType, reportPath, ignoredTraceIds ?? Array.Empty<string>()));
        }

        public IEnumerable<string> GetQuarantineItems()
        {
            lock (_lock)
            {
                return _items.Select(i => i.QuarantineItemId).ToList();
            }
        }

        public QuarantineItemAddedDetails GetQuarantineData(string itemId, out bool success)
        {
            QuarantineItemAddedDetails item = Find(new[] { itemId }).FirstOrDefault();
            success = item != null;
            return item;
        }

        public bool StartRestoreQuarantineItems(_ClientType clientType, string clientName, string[] ids)
        {
            lock (_lock)
            {
                if (_restoring || ids == null || ids.Length == 0)
                {
                    return false;
                }

                _restoring = true;
            }

            Task.Run(() => Restore(ids));
            return true;
        }

        public void DeleteQuarantineItems(_ClientType clientType, string clientName, string[] ids, out int deletedCount, out int failedCount)
        {
            List<QuarantineItemAddedDetails> items = Find(ids);
            deletedCount = 0;
            failedCount = ids.Length - items.Count;
            foreach (QuarantineItemAddedDetails item in items)
            {
                try
                {
                    File.Delete(StoredPath(item));
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    failedCount++;
                    continue;
                }

                Remove(item);
                deletedCount++;
            }
        }

        /// <summary>Quarantines the report's detections that are still untouched; ignored traces are only marked.</summary>
        private void Clean(_ClientType clientType, string reportPath, string[] ignoredTraceIds)
        {
            HistoryReport<ReportDetails> report = _history.Find(reportPath);
            if (report == null)
            {
                RaiseCleanState(_CleanState.CLEAN_STATE_ERROR_GENERAL, clientType, 0);
                return;
            }

            RaiseCleanState(_CleanState.CleanStateCleaning, clientType, 0);
            int quarantined = 0, ignored = 0;
            bool failed = false;
            foreach (Threat threat in report.ReportContent.Threats.Where(t => t.MainTrace.ActionTaken == HistoryService.NoAction))
            {
                if (ignoredTraceIds.Contains(threat.ThreatID.ToString()))
                {
                    threat.MainTrace.ActionTaken = "ignored";
                    ignored++;
                    continue;
                }

                QuarantineItemAddedDetails item = Quarantine(threat);
                if (item == null)
                {
                    failed = true;
                    continue;
                }

                threat.MainTrace.ActionTaken = "quarantined";
                quarantined++;
                QuarantineItemAdded?.Invoke(item);
                ItemRemediated?.Invoke(new ItemRemediatedDetails { ClientType = clientType });
            }

            // Saved once the clean's items are added and told: a reader of the list does not wait on the file.
            lock (_lock)
            {
                Save();
            }

            report.ReportContent.ObjectsQuarantined += quarantined;
            report.ReportContent.DetectionsIgnored += ignored;
            _history.Update(report);
            RaiseCleanState(failed ? _CleanState.CLEAN_STATE_ERROR_MALWAREDELETEFAILED : _CleanState.CLEAN_STATE_COMPLETED, clientType, quarantined);
        }

        /// <summary>Null when the file could not be moved; if it is still there it waits for delete-on-reboot.</summary>
        private QuarantineItemAddedDetails Quarantine(Threat threat)
        {
            string path = threat.MainTrace.ObjectPath;
            var item = new QuarantineItemAddedDetails
            {
                QuarantineItemId = Guid.NewGuid().ToString("N"),
                ThreatName = threat.ThreatName,
                CleanTime = DateTime.Now,
                ObjectType = Enum.Parse<_ScanObjectType>(threat.MainTrace.ObjectType, true),
                ObjectPath = path
            };
            try
            {
                Directory.CreateDirectory(QuarantineFolder);
                File.Move(path, StoredPath(item));
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                lock (_lock)
                {
                    if (File.Exists(path))
                    {
                        _deleteOnReboot.Add(path);
                    }
                }

                return null;
            }

            lock (_lock)
            {
                _items.Add(item);
            }

            return item;
        }

        private void Restore(string[] ids)
        {
            var result = new RestoreQuarantineItemsCompleteDetails { ErrorCode = _CCErrorCode.CCERR_OK };
            foreach (QuarantineItemAddedDetails item in Find(ids))
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(item.ObjectPath));
                    File.Move(StoredPath(item), item.ObjectPath);
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    result.ErrorCode = _CCErrorCode.CCERR_FAILED;
                    // An HRESULT of the Win32 facility carries the Windows error code in its low word.
                    result.WinErrorCode = (uint)ex.HResult >> 16 == 0x8007 ? ex.HResult & 0xFFFF : 0;
                    continue;
                }

                Remove(item);
            }

            lock (_lock)
            {
                _restoring = false;
            }

            RestoreQuarantineItemsComplete?.Invoke(result);
        }

        private static string StoredPath(QuarantineItemAddedDetails item) => Path.Combine(QuarantineFolder, item.QuarantineItemId);

        private List<QuarantineItemAddedDetails> Find(string[] ids)
        {
            lock (_lock)
            {
                return _items.Where(i => ids.Contains(i.QuarantineItemId)).ToList();
            }
        }

        private void Remove(QuarantineItemAddedDetails item)
        {
            lock (_lock)
            {
                _items.Remove(item);
                Save();
            }

            QuarantineItemRemoved?.Invoke(new QuarantineItemRemovedDetails { QuarantineItemId = item.QuarantineItemId });
        }

        // Called under the lock.
        private void Save() => _store.Save(nameof(CleanService), _state);

        private void RaiseCleanState(_CleanState state, _ClientType clientType, int remediated)
        {
            CleanStateChanged?.Invoke(new CleanStateChangeDetails { CleanState = state, ClientType = clientType, NumRemediatedItems = remediated });
        }

        /// <summary>What the engine keeps, with the defaults of a fresh install.</summary>
        private class Kept
        {
            public List<QuarantineItemAddedDetails> Items = new();
            public bool EnableMassUnquarantine;
        }
    }
}
