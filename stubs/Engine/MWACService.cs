// Stands in for the protection engine's web protection (MWAC) service (a plain stand-in whose settings and exclusions are kept in the engine store).
using Draberia.Protection.Interop;
using Microsoft.Extensions.Logging;
using PelvaZo.Data;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Interfaces;

namespace PelvaZo.Engine
{
    public class MWACService : IMWACService
    {
        private const _MwacState Off = 0;

        private readonly ILogger<MWACService> _logger;
        private readonly EngineStore _store;
        private readonly ILicenseService _licenseService;
        private readonly object _lock = new();
        private readonly Kept _state;
        private readonly List<MWACExclusionDetails> _exclusions;

        public MWACService(ILogger<MWACService> logger, EngineStore store, ILicenseService licenseService)
        {
            _logger = logger;
            _store = store;
            _licenseService = licenseService;
            _state = store.Load<Kept>(nameof(MWACService));
            _exclusions = _state.Exclusions;
        }

        public event Action<_MwacState> ProtectionStateChanged;
        public event Action<_MwacStatus> ProtectionStatusChanged;
        public event Action<WebsiteBlockedNotificationDetails> WebsiteBlocked;
        public event Action<MwacActionPromptedDetails> MwacActionPrompted;
        public event Action<BrowserGuardDetectionCount> BrowserGuardDetectionCountUpdated;
        public event Action<bool> BFPStateChanged;
        public event Action<MWACExclusionDetails> ExclusionAdded;
        public event Action<MWACExclusionDetails> ExclusionUpdated;
        public event Action<MWACExclusionDetails> ExclusionRemoved;
        public event Action ExclusionsCleared;

        public bool IsProtectionEnabled => ProtectionState == _MwacState.MwacStateOn;

        /// <summary>Web protection needs Premium, so a fresh free install starts with it off.</summary>
        public _MwacState ProtectionState { get; private set; } = Off;

        public _MwacStatus ProtectionStatus { get; private set; } = _MwacStatus.MwacStatusDisabled;

        /// <summary>Reads as off without Premium, whatever is kept.</summary>
        public BFPSettings BFPSettings => new() { IsBFPEnabled = _state.BFPEnabled && _licenseService.HasPremiumFeatures };

        /// <summary>Refused without Premium: the layer stays off and no change is raised.</summary>
        public void StartProtection()
        {
            if (IsProtectionEnabled || !_licenseService.HasPremiumFeatures) return;
            ProtectionState = _MwacState.MwacStateOn;
            ProtectionStateChanged?.Invoke(ProtectionState);
            SetStatus(_MwacStatus.MwacStatusStarted);
        }

        public void StopProtection()
        {
            if (!IsProtectionEnabled) return;
            ProtectionState = Off;
            ProtectionStateChanged?.Invoke(ProtectionState);
            SetStatus(_MwacStatus.MwacStatusDisabled);
        }

        /// <summary>Brute-force protection comes with Premium: without it the engine keeps the setting as it is.</summary>
        public void SetBFPEnabled(bool enabled)
        {
            if (_state.BFPEnabled == enabled || !_licenseService.HasPremiumFeatures) return;
            _state.BFPEnabled = enabled;
            Save();
            BFPStateChanged?.Invoke(enabled);
        }

        /// <summary>The stand-in blocks nothing by itself, so the reply is only recorded in the log.</summary>
        public void SendReply(int messageId, _MWACAction action)
        {
            _logger.LogInformation("Web protection prompt {MessageId} answered with {Action}", messageId, action);
        }

        public IEnumerable<MWACExclusionDetails> GetExclusionList()
        {
            lock (_lock)
            {
                return _exclusions.ToList();
            }
        }

        /// <summary>An exclusion of the same type and resource is not added twice.</summary>
        public void AddExclusion(_MwacExclusionType type, string resource)
        {
            var exclusion = new MWACExclusionDetails { ID = Guid.NewGuid().ToString(), Path = resource, ExclusionType = type };
            lock (_lock)
            {
                if (_exclusions.Any(x => x.ExclusionType == type && string.Equals(x.Path, resource, StringComparison.OrdinalIgnoreCase))) return;
                _exclusions.Add(exclusion);
                Save();
            }
            ExclusionAdded?.Invoke(exclusion);
        }

        public void UpdateExclusion(string id, _MwacExclusionType type, string resource)
        {
            MWACExclusionDetails exclusion;
            lock (_lock)
            {
                exclusion = _exclusions.FirstOrDefault(x => x.ID == id);
                if (exclusion == null) return;
                exclusion.ExclusionType = type;
                exclusion.Path = resource;
                Save();
            }
            ExclusionUpdated?.Invoke(exclusion);
        }

        public void RemoveExclusion(string id)
        {
            MWACExclusionDetails exclusion;
            lock (_lock)
            {
                exclusion = _exclusions.FirstOrDefault(x => x.ID == id);
                if (exclusion == null) return;
                _exclusions.Remove(exclusion);
                Save();
            }
            ExclusionRemoved?.Invoke(exclusion);
        }

        public void ClearExclusions()
        {
            lock (_lock)
            {
                _exclusions.Clear();
                Save();
            }
            ExclusionsCleared?.Invoke();
        }

        private void SetStatus(_MwacStatus status)
        {
            ProtectionStatus = status;
            ProtectionStatusChanged?.Invoke(status);
        }

        private void Save()
        {
            lock (_lock)
            {
                _store.Save(nameof(MWACService), _state);
            }
        }

        /// <summary>What the engine keeps, with the defaults of a fresh install.</summary>
        private class Kept
        {
            public List<MWACExclusionDetails> Exclusions = new();
            public bool BFPEnabled;
        }
    }
}
