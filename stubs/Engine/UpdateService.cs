// Stands in for the protection engine's update service (a plain stand-in whose settings are kept in the engine store): a check finds nothing newer than the installed version.
using System.Threading;
using Draberia.Protection.Interop;
using Microsoft.Extensions.Logging;
using PelvaZo.Services.Interfaces;

namespace PelvaZo.Engine
{
    public class UpdateService : IUpdateService
    {
        private readonly IMBAMService _mbamService;
        private readonly ILogger _logger;
        private readonly EngineStore _store;
        private readonly ILicenseService _licenseService;
        private readonly Kept _state;
        private readonly object _lock = new object();
        private bool _checking;

        public UpdateService(IMBAMService mbamService, ILogger<UpdateService> logger, EngineStore store, ILicenseService licenseService)
        {
            _mbamService = mbamService;
            _logger = logger;
            _store = store;
            _licenseService = licenseService;
            _state = store.Load<Kept>(nameof(UpdateService));
        }

        public event Action<_UpdatePackageType, bool, string> UpdateAvailable;
        public event Action<_UpdatePackageType, _UpdatePhase, int, int, int> UpdateProgress;
        public event Action<string, _UpdatePackageType, string, bool> UpdateDownloaded;
        public event Action<string, _UpdatePackageType, string, bool> UpdateApplied;
        public event Action<bool> AutoUpdateDbClsChanged;
        public event Action<bool> AutoUpdateSdkCtlrChanged;
        public event Action<bool> BetaChannelUpdatesChanged;
        public event Action<uint> UpdateCheckIntervalChanged;

        /// <summary>Automatic threat-intelligence updates come with Premium: without it the engine keeps the setting as it is and reads it as off.</summary>
        public bool AutoUpdateDbCls
        {
            get => _state.AutoUpdateDbCls && _licenseService.HasPremiumFeatures;
            set
            {
                if (_licenseService.HasPremiumFeatures) Set(ref _state.AutoUpdateDbCls, value, AutoUpdateDbClsChanged);
            }
        }

        public bool AutoUpdateSdkCtlr { get => _state.AutoUpdateSdkCtlr; set => Set(ref _state.AutoUpdateSdkCtlr, value, AutoUpdateSdkCtlrChanged); }

        /// <summary>Beta updates come with Premium, as AutoUpdateDbCls does.</summary>
        public bool BetaChannelUpdates
        {
            get => _state.BetaChannelUpdates && _licenseService.HasPremiumFeatures;
            set
            {
                if (_licenseService.HasPremiumFeatures) Set(ref _state.BetaChannelUpdates, value, BetaChannelUpdatesChanged);
            }
        }

        public uint UpdateCheckInterval { get => _state.UpdateCheckInterval; set => Set(ref _state.UpdateCheckInterval, value, UpdateCheckIntervalChanged); }

        public bool IsComponentUpdateInProgress
        {
            get { lock (_lock) return _checking; }
        }

        /// <summary>Nothing newer is ever found, so no installer is ever downloaded and waiting.</summary>
        public bool IsInstallerUpdatePending => false;

        /// <summary>
        /// Starts a check and returns at once; its progress and result come as events after the
        /// caller returns (posted to the caller's synchronization context, else the thread pool).
        /// </summary>
        public _UpdateResult Update(bool database, bool engine, bool installer, bool interactive)
        {
            if (!database && !engine && !installer)
            {
                return _UpdateResult.UPDATE_RESULT_NONE;
            }
            lock (_lock)
            {
                if (_checking)
                {
                    return _UpdateResult.UPDATE_RESULT_CHECK;
                }
                _checking = true;
            }

            var context = SynchronizationContext.Current;
            Action check = () => RunCheck(engine || installer);
            if (context != null)
            {
                context.Post(_ => check(), null);
            }
            else
            {
                Task.Run(check);
            }
            return _UpdateResult.UPDATE_RESULT_CHECK;
        }

        /// <summary>The stand-in's catalogue holds the installed version only, so it is never newer.</summary>
        public void GetUpdateDetails(_UpdatePackageType packageType, out bool newVersionAvailable, out string installerFile, out string newVersion)
        {
            newVersionAvailable = false;
            installerFile = null;
            newVersion = _mbamService.ProductVersion;
        }

        public void InstallNow()
        {
            _logger.LogInformation("InstallNow: no installer update is pending");
        }

        private void RunCheck(bool program)
        {
            UpdateProgress?.Invoke(_UpdatePackageType.Update_NONE, _UpdatePhase.UpdatePhase_CATALOG, 0, 1, 0);
            if (program)
            {
                GetUpdateDetails(_UpdatePackageType.Update_ENGINE, out bool available, out _, out string version);
                UpdateAvailable?.Invoke(_UpdatePackageType.Update_ENGINE, available, version);
            }
            lock (_lock)
            {
                _checking = false;
            }
            _logger.LogInformation("Update check done: version {Version} is current", _mbamService.ProductVersion);
            UpdateProgress?.Invoke(_UpdatePackageType.Update_NONE, _UpdatePhase.UpdatePhase_COMPLETE, 1, 1, 0);
        }

        private void Set<T>(ref T field, T value, Action<T> changed)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            _store.Save(nameof(UpdateService), _state);
            changed?.Invoke(value);
        }

        /// <summary>What the engine keeps, with the defaults of a fresh install.</summary>
        private class Kept
        {
            public bool AutoUpdateDbCls = true;
            public bool AutoUpdateSdkCtlr = true;
            public bool BetaChannelUpdates;
            public uint UpdateCheckInterval = 60;
        }
    }
}
