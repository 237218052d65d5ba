using Draberia.Protection.Interop;
using PelvaZo.Core.Events;
using PelvaZo.Services.Dto;

namespace PelvaZo.Services.Interfaces
{
    public interface IScanService
    {
        event Action ScanStartedEvent;
        event Action<ScanState> ScanStateChanged;
        event Action<ScanProgressEvent> ScanProgressEvent;
        event Action<ThreatDetectedEvent> ThreatDetectedEvent;
        ScanParameters GetScanParameters(_ScanType scanType);
        void StartScan(ScanParameters parameters);
        void ResumeScan();
        Task ShutdownAsync();
        ScanState GetScanState();
        _ScanPhase GetScanPhase();
        _ScanType GetScanType();
        /// <summary>Counts of the current or last scan; zero objects and zero threats before the first scan.</summary>
        ScanDetails GetScanDetails();
        /// <summary>Threats are numbered from 0 to ScanDetails.NumThreatsDetected - 1.</summary>
        ScanThreatDetails GetThreatDetails(uint id);
        /// <summary>Path of the report of the current or last scan.</summary>
        string GetIntermediateScanResults();
        /// <summary>Whether threats found by the scan are quarantined without asking.</summary>
        bool AutoClean();
    }
}
