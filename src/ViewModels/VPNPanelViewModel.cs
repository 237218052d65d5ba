/*
 * Backs a VPN status panel. The constructor reads the connection state, connection mode,
 * kill-switch setting, IP addresses, rule counts and selected servers from the VPN service.
 * Handlers subscribed to change events on that service and on the license service then keep the
 * bound properties current. The selected exit and entry regions are resolved to city models, and
 * their coordinates are projected to pin points on a fixed-size map. Navigating into the panel
 * refreshes the mode display and loads either the server-selection view or the purchase view into
 * the server-selection region, depending on the VPN license; commands publish aggregator events to
 * open or close modals or to reach VPN settings.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows;
using Draberia.Protection.Interop;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using PelvaZo.Services.Interfaces;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Services;
using PelvaZo.Interfaces;
using PelvaZo.Services.Dto;
using PelvaZo.UICommon;
using PelvaZo.Core.Interfaces;
using PelvaZo.Core.Models.VPN;
using PelvaZo.Core.Events;
using PelvaZo.Core.Enums;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels
{
    public class VPNPanelViewModel : BindableBase, INavigationAware
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;
        private readonly IVPNService _vpnService;
        private readonly ILicenseService _licenseService;
        private readonly IPoliciesService _policiesService;
        private readonly IDialogService _dialogService;
        private DelegateCommand _closeVPNCommand = null;
        private DelegateCommand _requireRulesCommand = null;
        private DelegateCommand _bypassRulesCommand = null;
        private DelegateCommand _openVPNSettingsCommand = null;
        private DelegateCommand _openServerLocationsCommand = null;
        private CityModel _exitServer = null;
        private CityModel _entryServer = null;
        private Point _exitServerLocation;
        private Point _entryServerLocation;
        /// <summary>
        /// Pixel size of the map the pins are placed on; both EntryServerLocation and
        /// ExitServerLocation are computed against this same width and height.
        /// </summary>
        private const double MAP_WIDTH = 344.0;
        private const double MAP_HEIGHT = 250.0;

        private bool _isConnected = false;
        private bool _isConnecting = false;
        private bool _showConnectionRules = false;
        private bool _showKillSwitch = false;
        private bool _showBlockingItems = false;
        private bool _showExcludingItems = false;
        private bool _showConnectionModeStatus = false;
        private string _privateIpAddress;
        private string _blockingItems;
        private string _excludingItems;
        private string _connectionModeStatus;
        private string _actualIpAddress;
        private readonly IOSFacilities _osFacilities;
        /// <summary>
        /// SynchronizationContext.Current is read on whichever thread builds this view model, and
        /// it is null on a thread that has none. OnHasVPNFeaturesChanged sends work to it, so
        /// construction has to happen on the UI thread for that handler to work.
        /// </summary>
        private readonly SynchronizationContext _uiContext = SynchronizationContext.Current;

        public VPNPanelViewModel(IRegionManager regionManager, IEventAggregator
            eventAggregator, IVPNService vpnService, ILicenseService licenseService, IPoliciesService policiesService, IDialogService dialogService, IOSFacilities osFacilities)
        {
            _eventAggregator = eventAggregator;
            _regionManager = regionManager;
            _vpnService = vpnService;
            _licenseService = licenseService;
            _policiesService = policiesService;
            _dialogService = dialogService;
            _osFacilities = osFacilities;
            // Initial values are written to the fields rather than through the properties, so no
            // change notifications are raised here. The kill switch counts only when it is enabled
            // and the state is Disconnected, the same rule OnKillSwitchEnabledChanged applies.
            _isConnected = _vpnService.ConnectionState == _VPNConnectionState.VPNConnectionStateConnected;
            _isConnecting = _vpnService.ConnectionState == _VPNConnectionState.VPNConnectionStateConnecting;
            _showConnectionRules = _vpnService.ConnectionMode != _VPNConnectionMode.VPNConnectionModeDefault;
            _showKillSwitch = _vpnService.KillSwitchEnabled && _vpnService.ConnectionState == _VPNConnectionState.VPNConnectionStateDisconnected;
            // Both addresses are fetched on a thread-pool thread and read through Result, so the
            // constructor blocks until the service answers. PrivateIpAddress goes through its
            // setter, which stores an empty or whitespace result as "-".
            ActualIpAddress = Task.Run(() => _vpnService.GetSystemIPAddress(_VPNIPAddressType.VPNIPAddressTypeInterface)).Result;
            PrivateIpAddress = Task.Run(() => _vpnService.GetSystemIPAddress(_VPNIPAddressType.VPNIPAddressTypeVPN)).Result;
            // These helpers also set ShowConnectionModeStatus, ShowBlockingItems and
            // ShowExcludingItems as a side effect, so the visibility flags match the texts from
            // the start.
            _connectionModeStatus = GetConnectionModeStatus();
            _blockingItems = GetBlockingItemsStatus();
            _excludingItems = GetExcludingItemsStatus();
            // Each service event is mapped to one handler below. Only the license-change handler
            // marshals its work onto the captured UI context.
            _vpnService.ConnectionStateChanged += OnConnectionStateChanged;
            _vpnService.ConnectionRulesListChanged += OnConnectionRulesListChanged;
            _vpnService.KillSwitchEnabledChanged += OnKillSwitchEnabledChanged;
            _vpnService.ActualIpAddressChanged += OnActualIpAddressChanged;
            _vpnService.PrivateIpAddressChanged += OnPrivateIpAddressChanged;
            _vpnService.SelectedServerRegionChanged += OnSelectedServerRegionChanged;
            _vpnService.VPNDriverTypeChanged += OnVPNDriverTypeChanged;
            _vpnService.LocationsChanged += OnLocationsChanged;
            _licenseService.HasVPNFeaturesChanged += OnHasVPNFeaturesChanged;

            // Resolves the service's current exit and entry regions through the ExitServer and
            // EntryServer setters, which also place the map pins.
            SetCurrentLocation();
        }

        public string ActualIpAddress
        {
            get => _actualIpAddress;
            set => SetProperty(ref _actualIpAddress, value);
        }

        /// <summary>
        /// The getter's result depends on IsConnected as well as the stored value. Example:
        /// Connecting stores the "NotConnected" text, then Connected flips IsConnected, and the
        /// getter returns "-" until OnPrivateIpAddressChanged delivers a real address.
        /// </summary>
        public string PrivateIpAddress
        {
            get
            {
                if (!IsConnected)
                {
                    return TranslationService.GetValue("NotConnected");
                }
                else
                {
                    // Even though the VPN is connected, we have to double check
                    // that the connection is ready and a ip-address has been assigned +
                    // retrieved. This is just a failsafe, if the state is 'connected', the IP should be retrieved
                    // and set by the event.
                    if (!string.Equals(_privateIpAddress, TranslationService.GetValue("NotConnected")))
                    {
                        return _privateIpAddress;
                    }
                    else
                    {
                        // Since the state is 'connected', display '-' while retrieving the private ip.
                        return "-";
                    }
                }
            }
            // The "NotConnected" text passes through unchanged, and the getter tests for exactly
            // that text, so handlers reset the address by assigning it.
            set
            {
                // Sometimes the driver can return an empty string instead of an error.
                if (string.IsNullOrWhiteSpace(value))
                {
                    SetProperty(ref _privateIpAddress, "-");
                }
                else
                {
                    SetProperty(ref _privateIpAddress, value);
                }
            }
        }

        public CityModel EntryServer
        {
            get => _entryServer;
            // The pin location is only recomputed for a non-null city, so assigning null leaves
            // EntryServerLocation at its previous point.
            set {
                SetProperty(ref _entryServer, value);
                if (_entryServer != null)
                {
                    EntryServerLocation = UiUtils.GetVPNMapPinLocation(_entryServer.Latitude, _entryServer.Longitude, MAP_WIDTH, MAP_HEIGHT);
                }
            }
        }

        public CityModel ExitServer
        {
            get => _exitServer;
            set
            {
                // Same pattern as EntryServer: a null city keeps the last ExitServerLocation.
                SetProperty(ref _exitServer, value);
                if (_exitServer != null)
                {
                    ExitServerLocation = UiUtils.GetVPNMapPinLocation(_exitServer.Latitude, _exitServer.Longitude, MAP_WIDTH, MAP_HEIGHT);
                }
            }
        }

        public Point EntryServerLocation
        {
            get => _entryServerLocation;
            set => SetProperty(ref _entryServerLocation, value);
        }

        public Point ExitServerLocation
        {
            get => _exitServerLocation;
            set => SetProperty(ref _exitServerLocation, value);
        }

        public bool IsConnected
        {
            get => _isConnected;
            // The callback runs only when the value actually changes, and it raises
            // PrivateIpAddress because that getter's output depends on IsConnected.
            set => SetProperty(ref _isConnected, value, () => RaisePropertyChanged(nameof(PrivateIpAddress)));
        }

        public bool IsConnecting
        {
            get => _isConnecting;
            set => SetProperty(ref _isConnecting, value);
        }

        public bool ShowConnectionRules
        {
            get => _showConnectionRules;
            set => SetProperty(ref _showConnectionRules, value);
        }

        public bool ShowKillSwitch
        {
            get => _showKillSwitch;
            set => SetProperty(ref _showKillSwitch, value);
        }

        public string ConnectionModeStatus
        {
            get => _connectionModeStatus;
            set => SetProperty(ref _connectionModeStatus, value);
        }

        public string BlockingItems
        {
            get => _blockingItems;
            set => SetProperty(ref _blockingItems, value);
        }

        public string ExcludingItems
        {
            get => _excludingItems;
            set => SetProperty(ref _excludingItems , value);
        }

        public bool ShowBlockingItems
        {
            get => _showBlockingItems;
            set => SetProperty(ref _showBlockingItems, value);
        }

        public bool ShowExcludingItems
        {
            get => _showExcludingItems;
            set => SetProperty(ref _showExcludingItems, value);
        }

        public bool ShowConnectionModeStatus
        {
            get => _showConnectionModeStatus;
            set => SetProperty(ref _showConnectionModeStatus , value);
        }

        /// <summary>
        /// Has no backing field and is read from the service on each access, so
        /// OnVPNDriverTypeChanged has to raise its change notification by hand.
        /// </summary>
        public bool IsWireGuardNTDriver => _vpnService.VPNDriverType == _VPNDriverType.VPNDriverTypeWireGuardNT;

        /// <summary>
        /// Also read live from the service; OnHasVPNFeaturesChanged raises its notification after
        /// switching views.
        /// </summary>
        public bool HasVpn => _licenseService.HasVPNFeatures;

        /// <summary>
        /// Returning true makes Prism reuse the existing instance for every navigation to this
        /// view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        /// <summary>
        /// The connection mode is re-read on each navigation because no mode-change event is
        /// subscribed. Addresses, rule counts and the kill switch are not refreshed here; they rely
        /// on the event handlers.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            ShowConnectionRules = _vpnService.ConnectionMode != _VPNConnectionMode.VPNConnectionModeDefault;
            ConnectionModeStatus = GetConnectionModeStatus();

            // Same region and view choice as OnHasVPNFeaturesChanged, keyed on the license's VPN
            // feature flag.
            if (_licenseService.HasVPNFeatures)
            {
                _regionManager.RequestNavigate("VPNServerSelectionRegion", "VPNServerSelectionView");
            }
            else
            {
                _regionManager.RequestNavigate("VPNServerSelectionRegion", "BuyVPNView");
            }
        }
        public void OnNavigatedFrom(NavigationContext navigationContext) {}

        /// <summary>
        /// Each command is created on first access and cached in its field, so bindings always
        /// receive the same instance.
        /// </summary>
        public DelegateCommand CloseVPNCommand =>
            _closeVPNCommand ?? (_closeVPNCommand = new DelegateCommand(ExecuteCloseVPNCommand));

        /// <summary>
        /// The require and bypass rule commands differ only in the PrimaryModalType they publish.
        /// </summary>
        public DelegateCommand OpenVPNConnectionRequireRulesCommand =>
            _requireRulesCommand ?? (_requireRulesCommand = new DelegateCommand(() =>
                {
                    _eventAggregator.GetEvent<DisplayPrimaryModalEvent>()
                        .Publish(PrimaryModalType.VPNConnectionRules_Require);
                }));

        public DelegateCommand OpenVPNConnectionBypassRulesCommand =>
            _bypassRulesCommand ?? (_bypassRulesCommand = new DelegateCommand(() =>
                {
                    _eventAggregator.GetEvent<DisplayPrimaryModalEvent>()
                        .Publish(PrimaryModalType.VPNConnectionRules_Bypass);
                }));

        public DelegateCommand OpenVPNSettingsCommand =>
            _openVPNSettingsCommand ?? (_openVPNSettingsCommand = new DelegateCommand(ExecuteOpenVPNSettingsCommand));

        public DelegateCommand OpenServerLocationsCommand =>
            _openServerLocationsCommand ?? (_openServerLocationsCommand = new DelegateCommand(OpenServerLocations));


        #region Utils

        private void ExecuteCloseVPNCommand()
        {
            _eventAggregator.GetEvent<ClosePrimaryModalEvent>().Publish();
        }

        private void ExecuteOpenVPNSettingsCommand()
        {
            // Navigation happens only when TamperProtectionLock returns false. In that case the
            // panel's modal is closed first, then the main content region is asked to show the VPN
            // settings page.
            if (!TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)TamperProtectionArea.PreferencesVPN))
            {
                ExecuteCloseVPNCommand();
                _eventAggregator.GetEvent<MainContentRegionNavigationRequested>().Publish(IMainContentRegionNavigationParams.Settings(SettingsPage.VPN));
            }
        }

        #endregion

        #region Event Handling
        /// <summary>
        /// Connecting and Disconnecting reset the stored private address to the "NotConnected"
        /// text, so a later Connected state shows "-" instead of a stale address. Unknown is
        /// handled exactly like Disconnected, and only those two states can show the kill switch.
        /// </summary>
        private void OnConnectionStateChanged(_VPNConnectionState newState, _VPNStatusCode _)
        {
            switch (newState)
            {
                case _VPNConnectionState.VPNConnectionStateConnected:
                    IsConnecting = false;
                    IsConnected = true;
                    ShowKillSwitch = false;
                    break;
                case _VPNConnectionState.VPNConnectionStateConnecting:
                    IsConnected = false;
                    IsConnecting = true;
                    ShowKillSwitch = false;
                    PrivateIpAddress = TranslationService.GetValue("NotConnected");
                    break;
                case _VPNConnectionState.VPNConnectionStateDisconnecting:
                    IsConnected = false;
                    IsConnecting = false;
                    ShowKillSwitch = false;
                    PrivateIpAddress = TranslationService.GetValue("NotConnected");
                    break;
                case _VPNConnectionState.VPNConnectionStateUnknown:
                case _VPNConnectionState.VPNConnectionStateDisconnected:
                    IsConnecting = false;
                    IsConnected = false;
                    ShowKillSwitch = _vpnService.KillSwitchEnabled;
                    break;
            }
        }

        /// <summary>
        /// The list argument is ignored; both counts are queried again from the service.
        /// </summary>
        private void OnConnectionRulesListChanged(List<ConnectionRule> _)
        {
            BlockingItems = GetBlockingItemsStatus();
            ExcludingItems = GetExcludingItemsStatus();
        }

        private void OnActualIpAddressChanged(string ipAddress)
        {
            ActualIpAddress = ipAddress;
        }

        private void OnPrivateIpAddressChanged(string ipAddress)
        {
            PrivateIpAddress = ipAddress;
        }

        private void OnKillSwitchEnabledChanged(bool killSwitchEnabled)
        {
            // Same condition the constructor uses: shown only while the switch is enabled and the
            // state is Disconnected.
            ShowKillSwitch = killSwitchEnabled &&
                             _vpnService.ConnectionState == _VPNConnectionState.VPNConnectionStateDisconnected;
        }

        /// <summary>
        /// The event already carries both region names, so the overload with parameters is used
        /// without querying the service again.
        /// </summary>
        private void OnSelectedServerRegionChanged(string exitServer, string entryServer)
        {
            SetCurrentLocation(exitServer, entryServer);
        }

        private void SetCurrentLocation()
        {
            // Used at construction and after the locations list changes, when no region names are
            // supplied and the service must be asked.
            _vpnService.GetSelectedRegion(out var exitServerRegion, out var entryServerRegion);
            SetCurrentLocation(exitServerRegion, entryServerRegion);
        }

        private void SetCurrentLocation(string exitServer, string entryServer)
        {
            // The CityModels being passed represents the chosen server's country & city info.
            ExitServer = _vpnService.GetCityLocation(exitServer);
            // The exit server is resolved before the entry server, so ExitServerLocation is
            // updated first. If either lookup gives null, that pin keeps its old position.
            EntryServer = _vpnService.GetCityLocation(entryServer);
        }

        /// <summary>
        /// A count of 1 uses the singular key, and any other count, including 0, uses the plural
        /// key. Zero also hides the line through ShowBlockingItems. A missing translation becomes
        /// an empty format string, giving an empty result. Example: 3 rules are formatted with
        /// "BlockingItemsStatus" and 3.
        /// </summary>
        private string GetBlockingItemsStatus()
        {
            int blockingRulesCount = _vpnService.GetRulesCount(_VPNConnectionRuleAction.VPNConnectionRuleActionRequireConnection);

            ShowBlockingItems = blockingRulesCount != 0;
            if (blockingRulesCount == 1)
            {
                return string.Format(TranslationService.GetValue("BlockingItemStatus") ?? "", blockingRulesCount);
            }
            return string.Format(TranslationService.GetValue("BlockingItemsStatus") ?? "", blockingRulesCount);
        }

        /// <summary>
        /// Mirrors GetBlockingItemsStatus for bypass rules: singular key only for exactly 1, and
        /// the visibility flag is false only for 0.
        /// </summary>
        private string GetExcludingItemsStatus()
        {
            int excludingRulesCount = _vpnService.GetRulesCount(_VPNConnectionRuleAction.VPNConnectionRuleActionBypassConnection);

            ShowExcludingItems = excludingRulesCount != 0;
            if (excludingRulesCount == 1)
            {
                return string.Format(TranslationService.GetValue("ExcludingItemStatus") ?? "", excludingRulesCount);
            }
            return string.Format(TranslationService.GetValue("ExcludingItemsStatus") ?? "", excludingRulesCount);
        }

        /// <summary>
        /// The visibility flag is true for any non-default mode, but only the two multihop modes
        /// produce text; any other mode returns an empty string.
        /// </summary>
        private string GetConnectionModeStatus()
        {
            ShowConnectionModeStatus = _vpnService.ConnectionMode != _VPNConnectionMode.VPNConnectionModeDefault;
            switch (_vpnService.ConnectionMode)
            {
                case _VPNConnectionMode.VPNConnectionModeMultihopAutomatic:
                    return TranslationService.GetValue("AutomaticMultihopEnabled");
                case _VPNConnectionMode.VPNConnectionModeMultihopManual:
                    return TranslationService.GetValue("ManualMultihopEnabled");
                default:
                    return "";
            }
        }

        /// <summary>
        /// The event's value is not used, because IsWireGuardNTDriver reads the driver type from
        /// the service when bindings re-query it.
        /// </summary>
        private void OnVPNDriverTypeChanged(_VPNDriverType type)
        {
            RaisePropertyChanged(nameof(IsWireGuardNTDriver));
        }

        private void OnHasVPNFeaturesChanged(bool hasVPN)
        {
            // Saving and restoring the synchronization context since this callback
            // may run on a different thread making requests to the region manager fail.
            _uiContext.Send(_ =>
            {
                if(hasVPN)
                {
                    _regionManager.RequestNavigate("VPNServerSelectionRegion", "VPNServerSelectionView");
                }
                else
                {
                    _regionManager.RequestNavigate("VPNServerSelectionRegion", "BuyVPNView");
                }
                RaisePropertyChanged(nameof(HasVpn));
            }, null);
        }

        /// <summary>
        /// The service's location data was replaced, so both servers are resolved again and their
        /// pins recomputed.
        /// </summary>
        private void OnLocationsChanged()
        {
            SetCurrentLocation();
        }

        /// <summary>
        /// Only asks the OS facilities to open a fixed web page; no view-model state changes.
        /// </summary>
        private void OpenServerLocations()
        {
            _osFacilities.OpenUrl(new Uri("https://www.vpn-vendor.example/privacy#map"));
        }
        #endregion
    }
}
