using Draberia.Protection.Interop;
using PelvaZo.Services.Dto.Models;

namespace PelvaZo.Services.Interfaces
{
    public interface ICleanService
    {
        event Action StartupComplete;
        event Action<CleanStateChangeDetails> CleanStateChanged;
        event Action<ItemRemediatedDetails> ItemRemediated;
        event Action<QuarantineItemAddedDetails> QuarantineItemAdded;
        event Action<QuarantineItemRemovedDetails> QuarantineItemRemoved;
        event Action<RestoreQuarantineItemsCompleteDetails> RestoreQuarantineItemsComplete;
        event Action MassUnquarantineComplete;
        bool EnableMassUnquarantine { get; set; }
        bool IsStartupComplete();
        /// <summary>Whether a delete-on-reboot is pending.</summary>
        bool IsDORRequired();
        /// <summary>Cleans the threats of the scan report, except the traces in ignoredTraceIds.</summary>
        void QueueClean(_ClientType clientType, string clientName, string reportPath, string[] ignoredTraceIds = null);
        IEnumerable<string> GetQuarantineItems();
        QuarantineItemAddedDetails GetQuarantineData(string itemId, out bool success);
        /// <summary>Completion is reported by RestoreQuarantineItemsComplete; false when the restore could not start.</summary>
        bool StartRestoreQuarantineItems(_ClientType clientType, string clientName, string[] ids);
        void DeleteQuarantineItems(_ClientType clientType, string clientName, string[] ids, out int deletedCount, out int failedCount);
    }
}
