// Stands in for the protection engine's exploit protection (AE) service (a plain stand-in whose options, exclusions and protected apps are kept in the engine store).
using Draberia.Protection.Interop;
using PelvaZo.Core.Enums;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Interfaces;

namespace PelvaZo.Engine
{
    public class AEService : IAEService
    {
        private const _AeState Off = 0;
        private const int AllFamilies = (int)(AeOptionFamily.Browsers | AeOptionFamily.Chromium | AeOptionFamily.PDFReaders
            | AeOptionFamily.MSOffice | AeOptionFamily.MediaPlayers | AeOptionFamily.Other);

        private readonly object _lock = new();
        private readonly EngineStore _store;
        private readonly ILicenseService _licenseService;
        private readonly Kept _state;
        private readonly List<AEExclusionDetails> _exclusions;
        private readonly Dictionary<string, ProtectedApp> _protectedApps;
        private readonly Dictionary<_AeOptionName, int> _options;

        public AEService(EngineStore store, ILicenseService licenseService)
        {
            _store = store;
            _licenseService = licenseService;
            _state = store.Load<Kept>(nameof(AEService));
            (_exclusions, _protectedApps, _options) = (_state.Exclusions, _state.ProtectedApps, _state.Options);
        }

        public event Action<_AeState> ProtectionStateChanged;
        public event Action<_AeStatus> ProtectionStatusChanged;
        public event Action<_AeOptionName, int> OptionChanged;
        public event Action<ExploitBlockNotificationDetails> ExploitBlocked;
        public event Action<AEExclusionDetails> ExclusionAdded;
        public event Action<AEExclusionDetails> ExclusionRemoved;
        public event Action ExclusionsCleared;

        public bool IsProtectionEnabled => ProtectionState == _AeState.AeStateOn;

        /// <summary>Exploit protection needs Premium, so a fresh free install starts with it off.</summary>
        public _AeState ProtectionState { get; private set; } = Off;

        public _AeStatus ProtectionStatus { get; private set; } = _AeStatus.AE_Misconfigured;

        /// <summary>Refused without Premium: the layer stays off and no change is raised.</summary>
        public void StartProtection()
        {
            if (IsProtectionEnabled || !_licenseService.HasPremiumFeatures) return;
            SetStatus(_AeStatus.AeStatusStarting);
            ProtectionState = _AeState.AeStateOn;
            ProtectionStateChanged?.Invoke(ProtectionState);
            SetStatus(_AeStatus.AeStatusStarted);
        }

        public void StopProtection()
        {
            if (!IsProtectionEnabled) return;
            SetStatus(_AeStatus.AeStatusStopping);
            ProtectionState = Off;
            ProtectionStateChanged?.Invoke(ProtectionState);
            // The client reads the status of a layer that is off as misconfigured.
            SetStatus(_AeStatus.AE_Misconfigured);
        }

        /// <summary>Reads as off (0) without Premium, whatever is kept.</summary>
        public int GetOption(_AeOptionName name)
        {
            lock (_lock)
            {
                return _licenseService.HasPremiumFeatures ? _options[name] : 0;
            }
        }

        /// <summary>The options come with Premium: without it the engine keeps them as they are.</summary>
        public void SetOption(_AeOptionName name, int value)
        {
            lock (_lock)
            {
                if (_options[name] == value || !_licenseService.HasPremiumFeatures) return;
                _options[name] = value;
                Save();
            }
            OptionChanged?.Invoke(name, value);
        }

        /// <summary>The application families (AeOptionFamily bits) an option can be set for.</summary>
        public int GetOptionValidFamilies(_AeOptionName name) => ValidFamilies(name);

        public IEnumerable<AEExclusionDetails> GetExclusionList()
        {
            lock (_lock)
            {
                return _exclusions.ToList();
            }
        }

        /// <summary>An exclusion of the same path is not added twice.</summary>
        public void AddExclusion(string path)
        {
            var exclusion = new AEExclusionDetails { ID = Guid.NewGuid().ToString(), Path = path };
            lock (_lock)
            {
                if (_exclusions.Any(x => string.Equals(x.Path, path, StringComparison.OrdinalIgnoreCase))) return;
                _exclusions.Add(exclusion);
                Save();
            }
            ExclusionAdded?.Invoke(exclusion);
        }

        public void RemoveExclusion(string id)
        {
            AEExclusionDetails exclusion;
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

        /// <summary>A copy, so the caller's edits count only once passed to ModProtectedApp.</summary>
        public ProtectedApp GetProtectedApp(string id)
        {
            lock (_lock)
            {
                return _protectedApps.TryGetValue(id, out var app) ? Copy(app) : null;
            }
        }

        public void AddProtectedApp(string displayName, string fileName, _AeAppFamilyId family, bool shielded)
        {
            var app = new ProtectedApp { Id = Guid.NewGuid().ToString(), DisplayName = displayName, FileName = fileName, Family = family, Shielded = shielded };
            lock (_lock)
            {
                _protectedApps[app.Id] = app;
                Save();
            }
        }

        public void ModProtectedApp(ProtectedApp protectedApp)
        {
            lock (_lock)
            {
                if (_protectedApps.ContainsKey(protectedApp.Id))
                {
                    _protectedApps[protectedApp.Id] = Copy(protectedApp);
                    Save();
                }
            }
        }

        private void SetStatus(_AeStatus status)
        {
            ProtectionStatus = status;
            ProtectionStatusChanged?.Invoke(status);
        }

        private void Save()
        {
            lock (_lock)
            {
                _store.Save(nameof(AEService), _state);
            }
        }

        private static ProtectedApp Copy(ProtectedApp app) => new()
        {
            Id = app.Id, DisplayName = app.DisplayName, FileName = app.FileName, Family = app.Family, Shielded = app.Shielded
        };

        /// <summary>Office abuse rules guard Office, the email rule mail clients, the VBScript rules browsers; memory rules guard every family.</summary>
        private static int ValidFamilies(_AeOptionName name) => name switch
        {
            _AeOptionName.AE_Option_Block_Untrusted_Attachments => 0,
            _AeOptionName.AeOptionOfficeBatchCommandAbusePrevent or _AeOptionName.AeOptionOfficeExcelMacroAbusePrevent
                or _AeOptionName.AeOptionOfficeLoadingPointsAbusePrevent or _AeOptionName.AeOptionOfficeScriptingAbusePrevent
                or _AeOptionName.AeOptionOfficeVbaAbusePrevent or _AeOptionName.AeOptionOfficeVbeAbusePrevent
                or _AeOptionName.AeOptionOfficeWmiAbusePrevent => (int)AeOptionFamily.MSOffice,
            _AeOptionName.AeOptionEmailClientScriptingAbusePrevent => (int)AeOptionFamily.Other,
            _AeOptionName.AeOptionIeVBScriptPayload or _AeOptionName.AeOptionDisableVBLib => (int)AeOptionFamily.Browsers,
            _ => AllFamilies
        };

        /// <summary>What the engine keeps, with the defaults of a fresh install.</summary>
        private class Kept
        {
            public List<AEExclusionDetails> Exclusions = new();
            public Dictionary<string, ProtectedApp> ProtectedApps = new();
            /// <summary>Each option starts on for every family it applies to; the attachment option (a plain 0/1) starts off.</summary>
            public Dictionary<_AeOptionName, int> Options = Enum.GetValues<_AeOptionName>().ToDictionary(name => name, ValidFamilies);
        }
    }
}
