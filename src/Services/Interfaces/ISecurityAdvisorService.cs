using PelvaZo.Core;
using PelvaZo.Services.Dto.Models;

namespace PelvaZo.Services.Interfaces
{
    public interface ISecurityAdvisorService
    {
        event Action<SecurityAdvisorItem> MonitoredItemChanged;
        event Action<SecurityAdvisorItem> NewProblem;
        event Action OpenScannerPanel;
        event Action OpenTamperProtectionPanel;
        event Action<SecurityAdvisorEnums.ConnectionState> ConnectionStateChanged;
        IEnumerable<SecurityAdvisorItem> MonitoredItems { get; }
        /// <summary>Devices of the last answer, empty before the first one.</summary>
        List<SecurityAdvisorDevice> LastDevices { get; }
        /// <summary>Seats of the last answer; null before the first one.</summary>
        DevicesVolumeInfo LastDevicesVolumeInfo { get; }
        /// <summary>Asks the server for the account's devices; null when the request fails.</summary>
        Task<List<SecurityAdvisorDevice>> RequestSecurityAdvisorMyDevicesFromHolocron();
        void UpdateOnDemandStates();
        void ResolveItem(SecurityAdvisorItem item);
        void IgnoreItem(SecurityAdvisorItem item);
        void RestoreItem(SecurityAdvisorItem item, bool recheck);
        /// <summary>True when every item of the category is ignored.</summary>
        bool IsCategoryIgnored(SecurityAdvisorEnums.MonitoredCategory category);
        /// <summary>True when no item of the category needs attention; for Ignored, when no item is ignored.</summary>
        bool IsCategoryResolved(SecurityAdvisorEnums.MonitoredCategory category);
    }
}
