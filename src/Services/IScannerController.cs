/*
 * Scan settings and scheduled scans, held behind one interface. Each setting property has an event
 * whose argument has the same type as the property. Exclusions can be listed, added by type and
 * path, removed by id or cleared.
 */
using Draberia.Protection.Interop;
using PelvaZo.Services.Dto.Models;

namespace PelvaZo.Services
{
    public interface IScannerController
    {
        /// <summary>
        /// Each of these six events passes the new value as a bool, _ScanPriority or
        /// _PupPumHandling.
        /// </summary>
        event Action<bool> ScanRootkitChanged;
        event Action<bool> ScanArchivesChanged;
        event Action<bool> EnableShurikenOptionChanged;
        event Action<_ScanPriority> ScanPriorityChanged;
        event Action<_PupPumHandling> PUPHandlingChanged;
        event Action<_PupPumHandling> PUMHandlingChanged;
        event Action<ScanExclusionDetails> ScanExclusionAdded;
        event Action<ScanExclusionDetails> ScanExclusionUpdated;
        event Action<ScanExclusionDetails> ScanExclusionRemoved;
        /// <summary>
        /// ScanExclusionsCleared carries no argument, unlike the other exclusion events.
        /// </summary>
        event Action ScanExclusionsCleared;
        /// <summary>Raised with the id of the new scheduled scan.</summary>
        event Action<string> ScheduledScanAdded;
        bool ScanRootkit { get; set; }
        bool ScanArchives { get; set; }
        bool EnableShuriken { get; set; }
        _ScanPriority ScanPriority { get; set; }
        _PupPumHandling PupHandling { get; set; }
        _PupPumHandling PumHandling { get; set; }
        /// <summary>Null when no scan has run yet.</summary>
        DateTime? GetLastScanTime();
        /// <summary>
        /// The UTC counterpart of GetLastScanTime.
        /// </summary>
        DateTime? GetLastScanTimeUtc();
        ScanParameters CreateScanParameters(_ScanType scanType);
        IEnumerable<ScanExclusionDetails> GetExclusionList();
        void AddScanExclusion(_ScanExclusionType type, string path);
        /// <summary>
        /// Takes the id found in ScanExclusionDetails, not the path that was added.
        /// </summary>
        void RemoveScanExclusion(string id);
        void ClearScanExclusions();
        /// <summary>Null when no scan is scheduled.</summary>
        string[] GetScheduledScanIDs();
        /// <summary>
        /// Callers get ids from GetScheduledScanIDs, checking it for null first.
        /// </summary>
        ScheduledScan GetScheduledScan(string scanId);
        ScanParameters GetScheduledScanParams(string scanId);
        /// <summary>
        /// Returns no id; the new id is reported through ScheduledScanAdded.
        /// </summary>
        void AddScheduledScan(ScanSchedule scanSchedule, ScanParameters scanParameters);
        void UpdateScheduledScan(string scanId, ScanSchedule scanSchedule, ScanParameters scanParameters);
    }
}
