// Stands in for the protection engine's real-time protection (RTP) service (a plain in-memory stand-in).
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
        private readonly object _lock = new();
        private readonly List<RTPExclusionDetails> _exclusions = new();
        private readonly List<string> _gameModeApps = new();
        private bool _autoClean = true;
        private bool _enableShuriken = true;
        private _WACIntegrationSetting _wacIntegration = _WACIntegrationSetting.WACI_ENABLED;
        private bool _autoGameModeSwitching;

        public RTPService(ILogger<RTPService> logger)
        {
            _logger = logger;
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

        public bool AutoClean
        {
            get => _autoClean;
            set
            {
                if (_autoClean == value) return;
                _autoClean = value;
                AutoCleanChanged?.Invoke(value);
            }
        }

        public bool EnableShuriken
        {
            get => _enableShuriken;
            set
            {
                if (_enableShuriken == value) return;
                _enableShuriken = value;
                EnableShurikenChanged?.Invoke(value);
            }
        }

        public _RtpPupPumHandling PUPHandling { get; set; } = _RtpPupPumHandling.PUP_HANDLING_QUARANTINE;

        public _RtpPupPumHandling PUMHandling { get; set; } = _RtpPupPumHandling.PUP_HANDLING_QUARANTINE;

        public _WACIntegrationSetting WacIntegration
        {
            get => _wacIntegration;
            set
            {
                if (_wacIntegration == value) return;
                _wacIntegration = value;
                WACIntegrationChanged?.Invoke(value);
            }
        }

        public bool AutoGameModeSwitching
        {
            get => _autoGameModeSwitching;
            set
            {
                if (_autoGameModeSwitching == value) return;
                _autoGameModeSwitching = value;
                AutoGameModeSwitchingChanged?.Invoke(value);
            }
        }

        public void StartProtection()
        {
            if (IsProtectionEnabled) return;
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
            }
            ExclusionRemoved?.Invoke(exclusion);
        }

        public void ClearExclusions()
        {
            lock (_lock)
            {
                _exclusions.Clear();
            }
            ExclusionsCleared?.Invoke();
        }

        private void SetStatus(_RTPStatus status)
        {
            Status = status;
            ProtectionStatusChanged?.Invoke(status);
        }
    }
}
