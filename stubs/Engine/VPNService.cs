// Stands in for the protection engine's VPN service (a plain stand-in whose settings, rules and
// chosen servers are kept in the engine store).
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Draberia.Protection.Interop;
using PelvaZo.Core.Enums;
using PelvaZo.Core.Models.VPN;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Interfaces;

namespace PelvaZo.Engine
{
    /// <summary>
    /// Connection state machine over a fixed server list. Connecting and disconnecting finish
    /// shortly after the call, as the engine's callbacks do; connecting needs the VPN entitlement.
    /// </summary>
    public class VPNService : IVPNService
    {
        private const int TransitionMilliseconds = 300;

        private readonly ILicenseService _licenseService;
        private readonly EngineStore _store;
        private readonly Kept _kept;
        private readonly object _lock = new();
        private _VPNConnectionState _state = _VPNConnectionState.VPNConnectionStateDisconnected;
        private int _transition;
        private int _serverNumber;
        private int _pauseSecondsLeft;
        private Timer _pauseTimer;

        public VPNService(ILicenseService licenseService, EngineStore store)
        {
            _licenseService = licenseService;
            _store = store;
            _kept = store.Load<Kept>(nameof(VPNService));
            Locations = new List<CountryModel>
            {
                Country("us", ("us-new-york", 40.71, -74.01), ("us-chicago", 41.88, -87.63), ("us-los-angeles", 34.05, -118.24)),
                Country("ca", ("ca-toronto", 43.65, -79.38), ("ca-vancouver", 49.28, -123.12)),
                Country("gb", ("gb-london", 51.51, -0.13), ("gb-manchester", 53.48, -2.24)),
                Country("de", ("de-frankfurt", 50.11, 8.68), ("de-berlin", 52.52, 13.40)),
                Country("nl", ("nl-amsterdam", 52.37, 4.90)),
                Country("jp", ("jp-tokyo", 35.68, 139.69)),
                Country("au", ("au-sydney", -33.87, 151.21))
            };
            _kept.ExitRegion ??= Locations[0].Cities[0].Id;
        }

        public event Action<_VPNConnectionState, _VPNStatusCode> ConnectionStateChanged;
        public event Action<_VPNAutoConnectReason> AutoConnectNotificationCallback;
        public event Action<string> ActualIpAddressChanged;
        public event Action<string> PrivateIpAddressChanged;
        public event Action<string, string> SelectedServerRegionChanged;
        public event Action LocationsChanged;
        public event Action<_VPNDriverType> VPNDriverTypeChanged;
        public event Action<string> DNSServerOverrideChanged;
        public event Action<bool> AutoConnectChanged;
        public event Action<bool> AutoConnectInsecureNetworksChanged;
        public event Action<bool> AllowLocalTrafficChanged;
        public event Action<bool> KillSwitchEnabledChanged;
        public event Action<List<ConnectionRule>> ConnectionRulesListChanged;
        public event Action<VPNPauseType> PauseVPNRequested;
        public event Action<int> PauseSecondElapsed;
        public event Action<ulong> ReconnectScheduled;

        public _VPNConnectionState ConnectionState
        {
            get { lock (_lock) return _state; }
        }

        /// <summary>Default mode has no entry server; multihop picks one (manual keeps the chosen one).</summary>
        public _VPNConnectionMode ConnectionMode
        {
            get { lock (_lock) return _kept.ConnectionMode; }
            set
            {
                string exit, entry;
                bool changed;
                lock (_lock)
                {
                    _kept.ConnectionMode = value;
                    exit = _kept.ExitRegion;
                    entry = EntryFor(value, exit, _kept.EntryRegion);
                    changed = entry != _kept.EntryRegion;
                    _kept.EntryRegion = entry;
                }
                Save();
                if (changed)
                {
                    SelectedServerRegionChanged?.Invoke(exit, entry);
                }
            }
        }

        public _VPNDriverType VPNDriverType
        {
            get => _kept.DriverType;
            set => Set(ref _kept.DriverType, value, VPNDriverTypeChanged);
        }

        public bool AutoConnect
        {
            get => _kept.AutoConnect;
            set => Set(ref _kept.AutoConnect, value, AutoConnectChanged);
        }

        public bool AutoConnectInsecureNetworks
        {
            get => _kept.AutoConnectInsecureNetworks;
            set => Set(ref _kept.AutoConnectInsecureNetworks, value, AutoConnectInsecureNetworksChanged);
        }

        public bool AllowLocalTraffic
        {
            get => _kept.AllowLocalTraffic;
            set => Set(ref _kept.AllowLocalTraffic, value, AllowLocalTrafficChanged);
        }

        public bool KillSwitchEnabled
        {
            get => _kept.KillSwitchEnabled;
            set => Set(ref _kept.KillSwitchEnabled, value, KillSwitchEnabledChanged);
        }

        public string DNSServerOverride
        {
            get => _kept.DnsServerOverride;
            set => Set(ref _kept.DnsServerOverride, value ?? "", DNSServerOverrideChanged);
        }

        public List<ConnectionRule> ConnectionRules
        {
            get { lock (_lock) return _kept.Rules.ToList(); }
        }

        public List<CountryModel> Locations { get; }

        public bool IsRefreshAvailable => ConnectionState == _VPNConnectionState.VPNConnectionStateConnected;

        public ulong ScheduledReconnectTickCount { get; private set; }

        public void Connect()
        {
            // Refused without the VPN entitlement; the state stays as it is, so no change is raised.
            if (!_licenseService.HasVPNFeatures)
            {
                return;
            }
            CancelPause();
            lock (_lock)
            {
                if (_state == _VPNConnectionState.VPNConnectionStateConnected || _state == _VPNConnectionState.VPNConnectionStateConnecting)
                {
                    return;
                }
            }
            Transition(_VPNConnectionState.VPNConnectionStateConnecting, _VPNConnectionState.VPNConnectionStateConnected);
        }

        public void Disconnect()
        {
            CancelPause();
            Stop();
        }

        /// <summary>Disconnects (or, while paused, restarts the countdown) and reconnects when the pause ends.</summary>
        public void PauseVPN(VPNPauseType pauseType)
        {
            int seconds = pauseType switch
            {
                VPNPauseType.Pause30Min => 1800,
                VPNPauseType.Pause1Hour => 3600,
                _ => 900
            };
            ulong tickCount;
            lock (_lock)
            {
                if (_state != _VPNConnectionState.VPNConnectionStateConnected && _state != _VPNConnectionState.VPNConnectionStateConnecting && _pauseTimer == null)
                {
                    return;
                }
                _pauseSecondsLeft = seconds;
                tickCount = ScheduledReconnectTickCount = unchecked((ulong)(uint)(Environment.TickCount + seconds * 1000));
                _pauseTimer ??= new Timer(_ => OnPauseSecond(), null, 1000, 1000);
            }
            PauseVPNRequested?.Invoke(pauseType);
            Stop();
            ReconnectScheduled?.Invoke(tickCount);
        }

        /// <summary>Reconnects through another server of the selected location, so the address changes.</summary>
        public void RefreshServer()
        {
            if (ConnectionState == _VPNConnectionState.VPNConnectionStateConnected)
            {
                Transition(_VPNConnectionState.VPNConnectionStateConnecting, _VPNConnectionState.VPNConnectionStateConnected, true);
            }
        }

        public string GetSystemIPAddress(_VPNIPAddressType addressType)
        {
            lock (_lock)
            {
                bool connected = _state == _VPNConnectionState.VPNConnectionStateConnected;
                int city = Cities().FindIndex(c => c.Id == _kept.ExitRegion);
                if (addressType == _VPNIPAddressType.VPNIPAddressTypeVPN)
                {
                    return connected ? $"10.8.{city}.{2 + _serverNumber % 250}" : "";
                }
                return connected ? $"198.51.100.{1 + (city * 16 + _serverNumber % 16) % 254}" : LocalAddress();
            }
        }

        public void GetSelectedRegion(out string exitServerRegion, out string entryServerRegion)
        {
            lock (_lock)
            {
                exitServerRegion = _kept.ExitRegion;
                entryServerRegion = _kept.EntryRegion;
            }
        }

        /// <summary>An unknown exit region is ignored; a connected VPN moves to the new servers.</summary>
        public void SetSelectedRegion(string exitServerRegion, string entryServerRegion)
        {
            if (GetCityLocation(exitServerRegion) == null)
            {
                return;
            }
            string entry;
            lock (_lock)
            {
                _kept.ExitRegion = exitServerRegion;
                entry = _kept.EntryRegion = EntryFor(_kept.ConnectionMode, exitServerRegion, GetCityLocation(entryServerRegion)?.Id);
            }
            Save();
            SelectedServerRegionChanged?.Invoke(exitServerRegion, entry);
            RefreshServer();
        }

        public CityModel GetCityLocation(string serverRegion) => Cities().FirstOrDefault(c => c.Id == serverRegion);

        public List<string> GetAvailableTunnelDrivers() => new List<string> { "WireGuard NT", "WireGuard" };

        public int GetRulesCount(_VPNConnectionRuleAction ruleAction)
        {
            lock (_lock)
            {
                return _kept.Rules.Count(r => r.RuleAction == ruleAction);
            }
        }

        public void AddConnectionRule(ConnectionRule connectionRule)
        {
            List<ConnectionRule> rules;
            lock (_lock)
            {
                _kept.Rules.Add(connectionRule);
                rules = _kept.Rules.ToList();
            }
            Save();
            ConnectionRulesListChanged?.Invoke(rules);
        }

        public void RemoveConnectionRule(ConnectionRule connectionRule)
        {
            List<ConnectionRule> rules;
            lock (_lock)
            {
                if (_kept.Rules.RemoveAll(r => r.RuleAction == connectionRule.RuleAction && r.RuleType == connectionRule.RuleType
                    && string.Equals(r.Target, connectionRule.Target, StringComparison.OrdinalIgnoreCase)) == 0)
                {
                    return;
                }
                rules = _kept.Rules.ToList();
            }
            Save();
            ConnectionRulesListChanged?.Invoke(rules);
        }

        private void Stop()
        {
            lock (_lock)
            {
                if (_state != _VPNConnectionState.VPNConnectionStateConnected && _state != _VPNConnectionState.VPNConnectionStateConnecting)
                {
                    return;
                }
            }
            Transition(_VPNConnectionState.VPNConnectionStateDisconnecting, _VPNConnectionState.VPNConnectionStateDisconnected);
        }

        /// <summary>Enters the passing state now and the final one shortly after, unless another transition started meanwhile.</summary>
        private void Transition(_VPNConnectionState passing, _VPNConnectionState final, bool newServer = false)
        {
            int transition;
            lock (_lock)
            {
                _state = passing;
                transition = ++_transition;
                if (newServer)
                {
                    _serverNumber++;
                }
            }
            ConnectionStateChanged?.Invoke(passing, _VPNStatusCode.OK);
            Task.Delay(TransitionMilliseconds).ContinueWith(_ =>
            {
                lock (_lock)
                {
                    if (transition != _transition)
                    {
                        return;
                    }
                    _state = final;
                }
                ConnectionStateChanged?.Invoke(final, _VPNStatusCode.OK);
                ActualIpAddressChanged?.Invoke(GetSystemIPAddress(_VPNIPAddressType.VPNIPAddressTypeInterface));
                PrivateIpAddressChanged?.Invoke(GetSystemIPAddress(_VPNIPAddressType.VPNIPAddressTypeVPN));
            });
        }

        private void OnPauseSecond()
        {
            int left;
            lock (_lock)
            {
                if (_pauseTimer == null)
                {
                    return;
                }
                left = --_pauseSecondsLeft;
                if (left == 0)
                {
                    EndPause();
                }
            }
            PauseSecondElapsed?.Invoke(left);
            if (left == 0)
            {
                Connect();
            }
        }

        private void CancelPause()
        {
            lock (_lock)
            {
                if (_pauseTimer == null)
                {
                    return;
                }
                EndPause();
            }
            ReconnectScheduled?.Invoke(0);
        }

        private void EndPause()
        {
            _pauseTimer.Dispose();
            _pauseTimer = null;
            ScheduledReconnectTickCount = 0;
        }

        /// <summary>Multihop entry: the chosen one in manual mode, else the first city of another country.</summary>
        private string EntryFor(_VPNConnectionMode mode, string exit, string chosenEntry)
        {
            if (mode == _VPNConnectionMode.VPNConnectionModeDefault)
            {
                return null;
            }
            if (mode == _VPNConnectionMode.VPNConnectionModeMultihopManual && chosenEntry != null)
            {
                return chosenEntry;
            }
            return Locations.First(country => !exit.StartsWith(country.Id)).Cities[0].Id;
        }

        private List<CityModel> Cities() => Locations.SelectMany(country => country.Cities).ToList();

        private void Set<T>(ref T field, T value, Action<T> changed)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            Save();
            changed?.Invoke(value);
        }

        private void Save()
        {
            lock (_lock)
            {
                _store.Save(nameof(VPNService), _kept);
            }
        }

        /// <summary>What the engine keeps: the settings, the connection rules and the chosen servers, with the defaults of a fresh install.</summary>
        private class Kept
        {
            public _VPNConnectionMode ConnectionMode = _VPNConnectionMode.VPNConnectionModeDefault;
            public _VPNDriverType DriverType = _VPNDriverType.VPNDRIVERTYPE_WIREGUARD_NT;
            public bool AutoConnect;
            public bool AutoConnectInsecureNetworks;
            public bool AllowLocalTraffic = true;
            public bool KillSwitchEnabled;
            public string DnsServerOverride = "";
            public string ExitRegion;
            public string EntryRegion;
            public List<ConnectionRule> Rules = new();
        }

        private static string LocalAddress() => NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .SelectMany(n => n.GetIPProperties().UnicastAddresses)
            .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork)?.Address.ToString() ?? "";

        private static CountryModel Country(string id, params (string Id, double Latitude, double Longitude)[] cities) => new CountryModel
        {
            Id = id,
            Cities = cities.Select(c => new CityModel { Id = c.Id, Latitude = c.Latitude, Longitude = c.Longitude }).ToList()
        };
    }
}
