/*
 * Declares the VPN connection's contract: commands to connect, disconnect, pause and refresh the
 * server, the connection's settings, the choice of exit and entry server region, and a list of
 * connection rules. Most settable properties have a matching Changed event that carries the new
 * value, so views can follow changes made elsewhere. A pause can be followed through
 * PauseVPNRequested, PauseSecondElapsed and ReconnectScheduled.
 */
using Draberia.Protection.Interop;
using PelvaZo.Core.Enums;
using PelvaZo.Core.Models.VPN;
using PelvaZo.Services.Dto;

namespace PelvaZo.Services.Interfaces
{
    public interface IVPNService
    {
        event Action<_VPNConnectionState, _VPNStatusCode> ConnectionStateChanged;
        event Action<_VPNAutoConnectReason> AutoConnectNotificationCallback;
        event Action<string> ActualIpAddressChanged;
        event Action<string> PrivateIpAddressChanged;
        /// <summary>Raised with the exit and the entry server region.</summary>
        event Action<string, string> SelectedServerRegionChanged;
        event Action LocationsChanged;
        event Action<_VPNDriverType> VPNDriverTypeChanged;
        event Action<string> DNSServerOverrideChanged;
        event Action<bool> AutoConnectChanged;
        event Action<bool> AutoConnectInsecureNetworksChanged;
        event Action<bool> AllowLocalTrafficChanged;
        event Action<bool> KillSwitchEnabledChanged;
        event Action<List<ConnectionRule>> ConnectionRulesListChanged;
        event Action<VPNPauseType> PauseVPNRequested;
        /// <summary>Raised each second of a pause with the seconds left.</summary>
        event Action<int> PauseSecondElapsed;
        /// <summary>Raised with the Environment.TickCount at which the paused VPN reconnects.</summary>
        event Action<ulong> ReconnectScheduled;
        /// <summary>
        /// Read-only here, so the state changes only through the commands below;
        /// ConnectionStateChanged reports each new state together with a status code.
        /// </summary>
        _VPNConnectionState ConnectionState { get; }
        _VPNConnectionMode ConnectionMode { get; set; }
        _VPNDriverType VPNDriverType { get; set; }
        bool AutoConnect { get; set; }
        bool AutoConnectInsecureNetworks { get; set; }
        bool AllowLocalTraffic { get; set; }
        bool KillSwitchEnabled { get; set; }
        string DNSServerOverride { get; set; }
        /// <summary>A copy, so callers may remove rules while walking it.</summary>
        List<ConnectionRule> ConnectionRules { get; }
        List<CountryModel> Locations { get; }
        bool IsRefreshAvailable { get; }
        /// <summary>Zero when no reconnect is scheduled.</summary>
        ulong ScheduledReconnectTickCount { get; }
        void Connect();
        void Disconnect();
        void PauseVPN(VPNPauseType pauseType);
        void RefreshServer();
        string GetSystemIPAddress(_VPNIPAddressType addressType);
        /// <summary>
        /// Regions come as a pair, exit first and entry second, in the same order as
        /// SelectedServerRegionChanged and SetSelectedRegion.
        /// </summary>
        void GetSelectedRegion(out string exitServerRegion, out string entryServerRegion);
        void SetSelectedRegion(string exitServerRegion, string entryServerRegion);
        /// <summary>Null when the region is unknown.</summary>
        CityModel GetCityLocation(string serverRegion);
        List<string> GetAvailableTunnelDrivers();
        /// <summary>
        /// Counts the rules whose action equals ruleAction, so the result splits ConnectionRules by
        /// action without copying the list.
        /// </summary>
        int GetRulesCount(_VPNConnectionRuleAction ruleAction);
        void AddConnectionRule(ConnectionRule connectionRule);
        void RemoveConnectionRule(ConnectionRule connectionRule);
    }
}
