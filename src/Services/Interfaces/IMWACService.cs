/*
 * Contract of a protection layer that blocks websites. State, status, blocked sites, prompts and
 * browser guard counts arrive as events. Brute force protection is switched through SetBFPEnabled,
 * and BFPStateChanged reports the new state. Exclusions are listed, added and updated by type and
 * resource, and removed by id.
 */
using Draberia.Protection.Interop;
using PelvaZo.Data;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Dto.Notifications;

namespace PelvaZo.Services.Interfaces
{
    public interface IMWACService
    {
        event Action<_MwacState> ProtectionStateChanged;
        event Action<_MwacStatus> ProtectionStatusChanged;
        event Action<WebsiteBlockedNotificationDetails> WebsiteBlocked;
        event Action<MwacActionPromptedDetails> MwacActionPrompted;
        /// <summary>
        /// Carries the same counts that IBrowserGuardService keeps and returns through
        /// GetDetectionsCount.
        /// </summary>
        event Action<BrowserGuardDetectionCount> BrowserGuardDetectionCountUpdated;
        /// <summary>Raised with the new brute force protection state.</summary>
        event Action<bool> BFPStateChanged;
        event Action<MWACExclusionDetails> ExclusionAdded;
        event Action<MWACExclusionDetails> ExclusionUpdated;
        event Action<MWACExclusionDetails> ExclusionRemoved;
        event Action ExclusionsCleared;
        bool IsProtectionEnabled { get; }
        _MwacState ProtectionState { get; }
        _MwacStatus ProtectionStatus { get; }
        /// <summary>
        /// BFPSettings has no setter, so brute force protection is switched only through
        /// SetBFPEnabled.
        /// </summary>
        BFPSettings BFPSettings { get; }
        void StartProtection();
        void StopProtection();
        void SetBFPEnabled(bool enabled);
        /// <summary>Answers a MwacActionPrompted prompt by its message id.</summary>
        void SendReply(int messageId, _MWACAction action);
        IEnumerable<MWACExclusionDetails> GetExclusionList();
        void AddExclusion(_MwacExclusionType type, string resource);
        void UpdateExclusion(string id, _MwacExclusionType type, string resource);
        void RemoveExclusion(string id);
        void ClearExclusions();
    }
}
