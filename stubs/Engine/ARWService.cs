// Stands in for the protection engine's ransomware protection (ARW) service (a plain stand-in whose exclusions are kept in the engine store).
using Draberia.Protection.Interop;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Interfaces;

namespace PelvaZo.Engine
{
    public class ARWService : IARWService
    {
        private const _ArwState Off = 0;

        private readonly object _lock = new();
        private readonly EngineStore _store;
        private readonly ILicenseService _licenseService;
        private readonly List<ARWExclusionDetails> _exclusions;

        public ARWService(EngineStore store, ILicenseService licenseService)
        {
            _store = store;
            _licenseService = licenseService;
            _exclusions = store.Load<List<ARWExclusionDetails>>(nameof(ARWService));
        }

        public event Action<_ArwState> ProtectionStateChanged;
        public event Action<_ArwStatus> ProtectionStatusChanged;
        public event Action<ARWThreatDetails> ThreatDetected;
        public event Action<ARWThreatDetails> ThreatStoppedButNotQuarantined;
        public event Action<ARWExclusionDetails> ExclusionAdded;
        public event Action<ARWExclusionDetails> ExclusionUpdated;
        public event Action<ARWExclusionDetails> ExclusionRemoved;
        public event Action ExclusionsCleared;

        public bool IsProtectionEnabled => ProtectionState == _ArwState.ArwStateOn;

        /// <summary>Ransomware protection needs Premium, so a fresh free install starts with it off.</summary>
        public _ArwState ProtectionState { get; private set; } = Off;

        public _ArwStatus ProtectionStatus { get; private set; } = _ArwStatus.ARW_Misconfigured;

        /// <summary>Refused without Premium: the layer stays off and no change is raised.</summary>
        public void StartProtection()
        {
            if (IsProtectionEnabled || !_licenseService.HasPremiumFeatures) return;
            SetStatus(_ArwStatus.ArwStatusStarting);
            ProtectionState = _ArwState.ArwStateOn;
            ProtectionStateChanged?.Invoke(ProtectionState);
            SetStatus(_ArwStatus.ArwStatusStarted);
        }

        public void StopProtection()
        {
            if (!IsProtectionEnabled) return;
            SetStatus(_ArwStatus.ArwStatusStopping);
            ProtectionState = Off;
            ProtectionStateChanged?.Invoke(ProtectionState);
            // The client reads the status of a layer that is off as misconfigured.
            SetStatus(_ArwStatus.ARW_Misconfigured);
        }

        public IEnumerable<ARWExclusionDetails> GetExclusionList()
        {
            lock (_lock)
            {
                return _exclusions.ToList();
            }
        }

        public void RemoveExclusion(string id)
        {
            ARWExclusionDetails exclusion;
            lock (_lock)
            {
                exclusion = _exclusions.FirstOrDefault(x => x.ID == id);
                if (exclusion == null) return;
                _exclusions.Remove(exclusion);
                _store.Save(nameof(ARWService), _exclusions);
            }
            ExclusionRemoved?.Invoke(exclusion);
        }

        public void ClearExclusions()
        {
            lock (_lock)
            {
                _exclusions.Clear();
                _store.Save(nameof(ARWService), _exclusions);
            }
            ExclusionsCleared?.Invoke();
        }

        private void SetStatus(_ArwStatus status)
        {
            ProtectionStatus = status;
            ProtectionStatusChanged?.Invoke(status);
        }
    }
}
