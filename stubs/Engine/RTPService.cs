// Stands in for the protection engine's real-time protection (RTP) service (a plain stand-in whose settings and exclusions are kept in the engine store).
using Draberia.Protection.Interop;
using Microsoft.Extensions.Logging;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Interfaces;

namespace PelvaZo.Engine
{
    public class RTPService : IRTPService
    {
        private const _RTPState Off = 0;

        private readonly ILogger<RTPService> _logger;
        private readonly EngineStore _store;
        private readonly ILicenseService _licenseService;
        private readonly object _lock = new();
        private readonly Kept _state;
        private readonly List<RTPExclusionDetails> _exclusions;
        private readonly List<string> _gameModeApps;

        public RTPService(ILogger<RTPService> logger, EngineStore store, ILicenseService licenseService)
        {
            _logger = logger;
            _store = store;
            _licenseService = licenseService;
            _state = store.Load<Kept>(nameof(RTPService));
            (_exclusions, _gameModeApps) = (_state.Exclusions, _state.GameModeApps);
        }

        public event Action<_RTPState> ProtectionStateChanged;
        public event Action<_RTPStatus> ProtectionStatusChanged;
        public event Action<RTPThreatDetails> ThreatDetected;
        public event Action<RTPThreatDetails> ScriptCLIDetected;
        public event Action<RTPActionPromptedDetails> ActionPrompted;
        public event Action<bool> AutoCleanChanged;
        public event Action<bool> EnableShurikenChanged;
        public event Action<_WACIntegrationSetting> WACIntegrationChanged;
        public event Action<bool> AutoGameModeSwitchingChanged;
        public event Action GameModeStarted;
        public event Action<string> GameModeAppAdded;
        public event Action<string> GameModeAppRemoved;
        public event Action GameModeAppsCleared;
        public event Action<RTPExclusionDetails> ExclusionAdded;
        public event Action<RTPExclusionDetails> ExclusionUpdated;
        public event Action<RTPExclusionDetails> ExclusionRemoved;
        public event Action ExclusionsCleared;

        public bool IsProtectionEnabled => State == _RTPState.RTPStateOn;

        /// <summary>Real-time protection needs Premium, so a fresh free install starts with it off.</summary>
        public _RTPState State { get; private set; } = Off;

        public _RTPStatus Status { get; private set; } = _RTPStatus.RTP_Misconfigured;

        /// <summary>Automatic quarantine comes with Premium: without it the engine keeps the setting as it is and reads it as off (as WacIntegration and AutoGameModeSwitching).</summary>
        public bool AutoClean
        {
            get => _state.AutoClean && _licenseService.HasPremiumFeatures;
            set
            {
                if (_state.AutoClean == value || !_licenseService.HasPremiumFeatures) return;
                _state.AutoClean = value;
                Save();
                AutoCleanChanged?.Invoke(value);
            }
        }

        public bool EnableShuriken
        {
            get => _state.EnableShuriken;
            set
            {
                if (_state.EnableShuriken == value) return;
                _state.EnableShuriken = value;
                Save();
                EnableShurikenChanged?.Invoke(value);
            }
        }

        public _RtpPupPumHandling PUPHandling { get => _state.PUPHandling; set { _state.PUPHandling = value; Save(); } }

        public _RtpPupPumHandling PUMHandling { get => _state.PUMHandling; set { _state.PUMHandling = value; Save(); } }

        public _WACIntegrationSetting WacIntegration
        {
            get => _licenseService.HasPremiumFeatures ? _state.WacIntegration : _WACIntegrationSetting.WACI_DISABLED;
            set
            {
                if (_state.WacIntegration == value || !_licenseService.HasPremiumFeatures) return;
                _state.WacIntegration = value;
                Save();
                WACIntegrationChanged?.Invoke(value);
            }
        }

        public bool AutoGameModeSwitching
        {
            get => _state.AutoGameModeSwitching && _licenseService.HasPremiumFeatures;
            set
            {
                if (_state.AutoGameModeSwitching == value || !_licenseService.HasPremiumFeatures) return;
                _state.AutoGameModeSwitching = value;
                Save();
                AutoGameModeSwitchingChanged?.Invoke(value);
            }
        }

        /// <summary>Refused without Premium: the layer stays off and no change is raised.</summary>
        public void StartProtection()
        {
            if (IsProtectionEnabled || !_licenseService.HasPremiumFeatures) return;
            SetStatus(_RTPStatus.RTPStatusStarting);
            State = _RTPState.RTPStateOn;
            ProtectionStateChanged?.Invoke(State);
            SetStatus(_RTPStatus.RTPStatusStarted);
        }

        public void StopProtection()
        {
            if (!IsProtectionEnabled) return;
            SetStatus(_RTPStatus.RTPStatusStopping);
            State = Off;
            ProtectionStateChanged?.Invoke(State);
            // The client reads the status of a layer that is off as misconfigured.
            SetStatus(_RTPStatus.RTP_Misconfigured);
        }

        /// <summary>The stand-in detects nothing by itself, so the reply is only recorded in the log.</summary>
        public void SendReply(int messageId, _RTPAction action)
        {
            _logger.LogInformation("RTP prompt {MessageId} answered with {Action}", messageId, action);
        }

        public string[] GetGameModeAppIDs()
        {
            lock (_lock)
            {
                return _gameModeApps.Count == 0 ? null : _gameModeApps.ToArray();
            }
        }

        public void ClearGameModeApps()
        {
            lock (_lock)
            {
                _gameModeApps.Clear();
                Save();
            }
            GameModeAppsCleared?.Invoke();
        }

        public IEnumerable<RTPExclusionDetails> GetExclusionList()
        {
            lock (_lock)
            {
                return _exclusions.ToList();
            }
        }

        /// <summary>A process exclusion for PROCESS, a path exclusion for files and folders; an existing one is not added twice.</summary>
        public void AddExclusion(_ScanExclusionType type, string location)
        {
            var exclusion = new RTPExclusionDetails
            {
                ID = Guid.NewGuid().ToString(),
                Path = location,
                ExclusionType = type == _ScanExclusionType.PROCESS ? _RtpExclusionType.RtpExclusionType_Process : _RtpExclusionType.RtpExclusionType_FilePath
            };
            lock (_lock)
            {
                if (_exclusions.Any(x => x.ExclusionType == exclusion.ExclusionType && string.Equals(x.Path, location, StringComparison.OrdinalIgnoreCase))) return;
                _exclusions.Add(exclusion);
                Save();
            }
            ExclusionAdded?.Invoke(exclusion);
        }

        public void RemoveExclusion(string id)
        {
            RTPExclusionDetails exclusion;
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

        private void SetStatus(_RTPStatus status)
        {
            Status = status;
            ProtectionStatusChanged?.Invoke(status);
        }

        private void Save()
        {
            lock (_lock)
            {
                _store.Save(nameof(RTPService), _state);
            }
        }

        /// <summary>What the engine keeps, with the defaults of a fresh install.</summary>
        private class Kept
        {
            public List<RTPExclusionDetails> Exclusions = new();
            public List<string> GameModeApps = new();
            public bool AutoClean = true;
            public bool EnableShuriken = true;
            public _RtpPupPumHandling PUPHandling = _RtpPupPumHandling.PUP_HANDLING_QUARANTINE;
            public _RtpPupPumHandling PUMHandling = _RtpPupPumHandling.PUP_HANDLING_QUARANTINE;
            public _WACIntegrationSetting WacIntegration = _WACIntegrationSetting.WACI_ENABLED;
            public bool AutoGameModeSwitching;
        }
    }
}
