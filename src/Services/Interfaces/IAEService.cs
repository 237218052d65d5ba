/*
 * Contract of a protection layer with its own state and status, integer options keyed by
 * _AeOptionName, an exclusion list and a set of protected applications. Exclusions are added by
 * path and removed by id. Every change is announced through a matching event, so a view model can
 * stay current by subscribing instead of polling.
 */
using Draberia.Protection.Interop;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Dto.Notifications;

namespace PelvaZo.Services.Interfaces
{
    public interface IAEService
    {
        event Action<_AeState> ProtectionStateChanged;
        event Action<_AeStatus> ProtectionStatusChanged;
        /// <summary>
        /// Raised with the option and its new integer value, in the same form that GetOption
        /// returns and SetOption takes.
        /// </summary>
        event Action<_AeOptionName, int> OptionChanged;
        event Action<ExploitBlockNotificationDetails> ExploitBlocked;
        event Action<AEExclusionDetails> ExclusionAdded;
        event Action<AEExclusionDetails> ExclusionRemoved;
        event Action ExclusionsCleared;
        bool IsProtectionEnabled { get; }
        _AeState ProtectionState { get; }
        _AeStatus ProtectionStatus { get; }
        void StartProtection();
        void StopProtection();
        int GetOption(_AeOptionName name);
        void SetOption(_AeOptionName name, int value);
        int GetOptionValidFamilies(_AeOptionName name);
        IEnumerable<AEExclusionDetails> GetExclusionList();
        void AddExclusion(string path);
        void RemoveExclusion(string id);
        void ClearExclusions();
        /// <summary>Null when no protected application has this id.</summary>
        ProtectedApp GetProtectedApp(string id);
        void AddProtectedApp(string displayName, string fileName, _AeAppFamilyId family, bool shielded);
        void ModProtectedApp(ProtectedApp protectedApp);
    }
}
