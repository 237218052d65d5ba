/*
 * Contract of a protection layer that reports state, status and threats through events and keeps
 * an exclusion list. It offers no way to add an exclusion, only to list them, remove one by id and
 * clear them all, while ExclusionAdded and ExclusionUpdated still announce such changes.
 */
using Draberia.Protection.Interop;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Dto.Notifications;

namespace PelvaZo.Services.Interfaces
{
    public interface IARWService
    {
        event Action<_ArwState> ProtectionStateChanged;
        event Action<_ArwStatus> ProtectionStatusChanged;
        event Action<ARWThreatDetails> ThreatDetected;
        event Action<ARWThreatDetails> ThreatStoppedButNotQuarantined;
        event Action<ARWExclusionDetails> ExclusionAdded;
        event Action<ARWExclusionDetails> ExclusionUpdated;
        event Action<ARWExclusionDetails> ExclusionRemoved;
        event Action ExclusionsCleared;
        bool IsProtectionEnabled { get; }
        _ArwState ProtectionState { get; }
        _ArwStatus ProtectionStatus { get; }
        void StartProtection();
        void StopProtection();
        IEnumerable<ARWExclusionDetails> GetExclusionList();
        void RemoveExclusion(string id);
        void ClearExclusions();
    }
}
