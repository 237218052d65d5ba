/*
 * Contract of a protection layer that reports state, status, detected threats, blocked scripts and
 * action prompts through events. Its settings are properties: automatic cleaning, PUP and PUM
 * handling, web integration and automatic game mode switching. It also keeps a list of game mode
 * applications and a list of exclusions.
 */
using Draberia.Protection.Interop;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Dto.Notifications;

namespace PelvaZo.Services.Interfaces
{
    public interface IRTPService
    {
        event Action<_RTPState> ProtectionStateChanged;
        event Action<_RTPStatus> ProtectionStatusChanged;
        event Action<RTPThreatDetails> ThreatDetected;
        /// <summary>A script or command line was blocked without a file to quarantine.</summary>
        event Action<RTPThreatDetails> ScriptCLIDetected;
        event Action<RTPActionPromptedDetails> ActionPrompted;
        event Action<bool> AutoCleanChanged;
        event Action<bool> EnableShurikenChanged;
        event Action<_WACIntegrationSetting> WACIntegrationChanged;
        event Action<bool> AutoGameModeSwitchingChanged;
        event Action GameModeStarted;
        event Action<string> GameModeAppAdded;
        event Action<string> GameModeAppRemoved;
        /// <summary>
        /// Game mode apps can be listed and cleared here but not added or removed one by one.
        /// GameModeAppAdded and GameModeAppRemoved report single changes with the app id as a
        /// string.
        /// </summary>
        event Action GameModeAppsCleared;
        event Action<RTPExclusionDetails> ExclusionAdded;
        event Action<RTPExclusionDetails> ExclusionUpdated;
        event Action<RTPExclusionDetails> ExclusionRemoved;
        event Action ExclusionsCleared;
        bool IsProtectionEnabled { get; }
        _RTPState State { get; }
        _RTPStatus Status { get; }
        bool AutoClean { get; set; }
        bool EnableShuriken { get; set; }
        /// <summary>
        /// PUPHandling and PUMHandling have no change events, unlike AutoClean, EnableShuriken,
        /// WacIntegration and AutoGameModeSwitching, so a view has to read them again to see a
        /// change.
        /// </summary>
        _RtpPupPumHandling PUPHandling { get; set; }
        _RtpPupPumHandling PUMHandling { get; set; }
        _WACIntegrationSetting WacIntegration { get; set; }
        bool AutoGameModeSwitching { get; set; }
        void StartProtection();
        void StopProtection();
        /// <summary>Answers an ActionPrompted prompt by its message id.</summary>
        void SendReply(int messageId, _RTPAction action);
        /// <summary>Null when no application is set for game mode.</summary>
        string[] GetGameModeAppIDs();
        void ClearGameModeApps();
        IEnumerable<RTPExclusionDetails> GetExclusionList();
        /// <summary>
        /// Exclusions are added by _ScanExclusionType and location, and removed by id.
        /// </summary>
        void AddExclusion(_ScanExclusionType type, string location);
        void RemoveExclusion(string id);
        void ClearExclusions();
    }
}
