using Draberia.Protection.Interop;

namespace PelvaZo.Services.Interfaces
{
    public interface IUpdateService
    {
        /// <summary>Raised with the package type, whether an update is available and its version.</summary>
        event Action<_UpdatePackageType, bool, string> UpdateAvailable;
        event Action<_UpdatePackageType, _UpdatePhase, int, int, int> UpdateProgress;
        /// <summary>Raised with the file path, the package type, the new version and success.</summary>
        event Action<string, _UpdatePackageType, string, bool> UpdateDownloaded;
        event Action<string, _UpdatePackageType, string, bool> UpdateApplied;
        event Action<bool> AutoUpdateDbClsChanged;
        event Action<bool> AutoUpdateSdkCtlrChanged;
        event Action<bool> BetaChannelUpdatesChanged;
        event Action<uint> UpdateCheckIntervalChanged;
        bool AutoUpdateDbCls { get; set; }
        bool AutoUpdateSdkCtlr { get; set; }
        bool BetaChannelUpdates { get; set; }
        /// <summary>Minutes between update checks.</summary>
        uint UpdateCheckInterval { get; set; }
        bool IsComponentUpdateInProgress { get; }
        bool IsInstallerUpdatePending { get; }
        _UpdateResult Update(bool database, bool engine, bool installer, bool interactive);
        void GetUpdateDetails(_UpdatePackageType packageType, out bool newVersionAvailable, out string installerFile, out string newVersion);
        void InstallNow();
    }
}
