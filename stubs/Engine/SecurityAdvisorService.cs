// Stands in for the protection engine's security advisor service (a plain in-memory stand-in).
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;
using static PelvaZo.Core.SecurityAdvisorEnums;

namespace PelvaZo.Engine
{
    /// <summary>
    /// Holds the monitored items of this PC. Recent scans, scheduled scans and tamper protection are
    /// read from the scanner and the policies on demand; the others keep the state they were given.
    /// The account's other devices come from the devices server.
    /// </summary>
    public class SecurityAdvisorService : ISecurityAdvisorService
    {
        private static readonly HttpClient HttpClient = new() { Timeout = TimeSpan.FromSeconds(15) };
        private static readonly TimeSpan RecentScanAge = TimeSpan.FromDays(7);

        private readonly IScannerController _scannerController;
        private readonly IPoliciesService _policiesService;
        private readonly ILogger<SecurityAdvisorService> _logger;
        private readonly List<SecurityAdvisorItem> _items;

        public SecurityAdvisorService(IScannerController scannerController, IPoliciesService policiesService, ILogger<SecurityAdvisorService> logger)
        {
            _scannerController = scannerController;
            _policiesService = policiesService;
            _logger = logger;
            // A fresh free install: the Premium protection layers are off.
            _items = new List<SecurityAdvisorItem>
            {
                Item(MonitoredItem.MalwareProtection, MonitoredCard.Protection, MonitoredCategory.CriticalIssue, ItemState.Warning, true),
                Item(MonitoredItem.WebProtection, MonitoredCard.Protection, MonitoredCategory.CriticalIssue, ItemState.Warning, true),
                Item(MonitoredItem.RansomwareProtection, MonitoredCard.Protection, MonitoredCategory.CriticalIssue, ItemState.Warning, true),
                Item(MonitoredItem.ExploitProtection, MonitoredCard.Protection, MonitoredCategory.CriticalIssue, ItemState.Warning, true),
                Item(MonitoredItem.AntiVirusPrograms, MonitoredCard.Protection, MonitoredCategory.CriticalIssue, ItemState.Ok, false),
                Item(MonitoredItem.Firewall, MonitoredCard.Protection, MonitoredCategory.CriticalIssue, ItemState.Ok, false),
                Item(MonitoredItem.RecentScans, MonitoredCard.Scanner, MonitoredCategory.CriticalIssue, ItemState.Warning, false),
                Item(MonitoredItem.ScheduledScans, MonitoredCard.Scanner, MonitoredCategory.Warning, ItemState.Warning, true),
                Item(MonitoredItem.MBAutoUpdates, MonitoredCard.Definitions, MonitoredCategory.Warning, ItemState.Ok, false),
                Item(MonitoredItem.BruteForceProtection, MonitoredCard.Protocol, MonitoredCategory.Warning, ItemState.Warning, true),
                Item(MonitoredItem.TamperProtection, MonitoredCard.Protocol, MonitoredCategory.Warning, ItemState.Warning, false),
                Item(MonitoredItem.Wifi, MonitoredCard.Protocol, MonitoredCategory.Warning, ItemState.Ok, false),
                Item(MonitoredItem.WindowsUpdates, MonitoredCard.Updates, MonitoredCategory.Recommendation, ItemState.Ok, false),
                Item(MonitoredItem.ChromeUpdates, MonitoredCard.Updates, MonitoredCategory.Recommendation, ItemState.Ok, false),
                Item(MonitoredItem.BrowserGuard, MonitoredCard.Maintenance, MonitoredCategory.Recommendation, ItemState.Warning, false),
                Item(MonitoredItem.DeviceUptime, MonitoredCard.Maintenance, MonitoredCategory.Recommendation, ItemState.Ok, false),
                Item(MonitoredItem.StartupImpact, MonitoredCard.Maintenance, MonitoredCategory.Recommendation, ItemState.Ok, false)
            };
            foreach (var item in _items)
            {
                item.State = OnDemandState(item.Type) ?? item.State;
            }
        }

        public event Action<SecurityAdvisorItem> MonitoredItemChanged;
        public event Action<SecurityAdvisorItem> NewProblem;
        public event Action OpenScannerPanel;
        public event Action OpenTamperProtectionPanel;
        public event Action<ConnectionState> ConnectionStateChanged;

        public IEnumerable<SecurityAdvisorItem> MonitoredItems => _items;
        public List<SecurityAdvisorDevice> LastDevices { get; private set; } = new();
        public DevicesVolumeInfo LastDevicesVolumeInfo { get; private set; }

        public async Task<List<SecurityAdvisorDevice>> RequestSecurityAdvisorMyDevicesFromHolocron()
        {
            DevicesAnswer answer;
            try
            {
                answer = await HttpClient.GetFromJsonAsync<DevicesAnswer>(EngineSettings.ServerUrl("devices"));
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is System.Text.Json.JsonException)
            {
                _logger.Warning(e, "Security advisor devices request failed");
                ConnectionStateChanged?.Invoke(ConnectionState.Failed);
                return null;
            }
            if (answer?.Devices == null)
            {
                ConnectionStateChanged?.Invoke(ConnectionState.DataNotAvailable);
                return null;
            }
            LastDevices = answer.Devices;
            LastDevicesVolumeInfo = answer.VolumeInfo;
            ConnectionStateChanged?.Invoke(ConnectionState.Success);
            return answer.Devices;
        }

        public void UpdateOnDemandStates()
        {
            foreach (var item in _items)
            {
                if (OnDemandState(item.Type) is ItemState state && state != item.State)
                {
                    SetState(item, state);
                }
            }
        }

        /// <summary>Scans and tamper protection are resolved by the user in their panel; the others turn Ok.</summary>
        public void ResolveItem(SecurityAdvisorItem item)
        {
            switch (item.Type)
            {
                case MonitoredItem.RecentScans:
                case MonitoredItem.ScheduledScans:
                    OpenScannerPanel?.Invoke();
                    break;
                case MonitoredItem.TamperProtection:
                    OpenTamperProtectionPanel?.Invoke();
                    break;
                default:
                    var own = Own(item);
                    own.ItemResolved = true;
                    SetState(own, ItemState.Ok);
                    break;
            }
        }

        public void IgnoreItem(SecurityAdvisorItem item)
        {
            var own = Own(item);
            own.Ignored = true;
            MonitoredItemChanged?.Invoke(own);
        }

        public void RestoreItem(SecurityAdvisorItem item, bool recheck)
        {
            var own = Own(item);
            own.Ignored = false;
            if (recheck)
            {
                own.State = OnDemandState(own.Type) ?? own.State;
            }
            MonitoredItemChanged?.Invoke(own);
            if (own.State == ItemState.Warning)
            {
                NewProblem?.Invoke(own);
            }
        }

        public bool IsCategoryIgnored(MonitoredCategory category)
        {
            var items = _items.Where(i => i.Category == category).ToList();
            return items.Count > 0 && items.All(i => i.Ignored);
        }

        public bool IsCategoryResolved(MonitoredCategory category) => category == MonitoredCategory.Ignored
            ? !_items.Any(i => i.Ignored)
            : _items.Where(i => i.Category == category && !i.Ignored).All(i => i.State == ItemState.Ok);

        private void SetState(SecurityAdvisorItem item, ItemState state)
        {
            item.State = state;
            MonitoredItemChanged?.Invoke(item);
            if (state == ItemState.Warning && !item.Ignored)
            {
                NewProblem?.Invoke(item);
            }
        }

        /// <summary>The state read from the scanner or the policies; null for the items kept in memory.</summary>
        private ItemState? OnDemandState(MonitoredItem type)
        {
            bool? ok = type switch
            {
                MonitoredItem.RecentScans => DateTime.UtcNow - _scannerController.GetLastScanTimeUtc() < RecentScanAge,
                MonitoredItem.ScheduledScans => _scannerController.GetScheduledScanIDs()?.Length > 0,
                MonitoredItem.TamperProtection => _policiesService.RestrictAccess,
                _ => null
            };
            return ok == null ? null : ok.Value ? ItemState.Ok : ItemState.Warning;
        }

        private SecurityAdvisorItem Own(SecurityAdvisorItem item) => _items.Single(i => i.Type == item.Type);

        private static SecurityAdvisorItem Item(MonitoredItem type, MonitoredCard card, MonitoredCategory category, ItemState state, bool premium) =>
            new SecurityAdvisorItem { Type = type, Card = card, Category = category, State = state, IsPremiumFeature = premium };

        private class DevicesAnswer
        {
            public List<SecurityAdvisorDevice> Devices { get; set; }
            public DevicesVolumeInfo VolumeInfo { get; set; }
        }
    }
}
