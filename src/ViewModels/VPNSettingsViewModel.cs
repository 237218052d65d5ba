/*
 * Backs the VPN settings page by reading and writing each option straight through the VPN service,
 * and by turning the service's change events into property-change notifications so bound controls
 * follow the service. Handlers are attached in OnNavigatedTo and detached in OnNavigatedFrom, so
 * updates reach the view only while the page is shown; the driver list, rules summary and
 * connection flags are loaded on each arrival. Three changes go through a confirmation dialog
 * whose callback decides whether the value is written: enabling the kill switch, disabling
 * auto-connect while the kill switch is on, and choosing the NT driver. Editing connection rules
 * and the alternate DNS is handed to modals through the event aggregator, and restoring defaults
 * checks a tamper protection lock before asking for confirmation.
 */
using System.Collections.Generic;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Services;
using PelvaZo.Services.Interfaces;
using PelvaZo.UICommon;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using Draberia.Protection.Interop;
using PelvaZo.Services.Dto;
using PelvaZo.Enums;
using static PelvaZo.Services.TranslationService;
using static PelvaZo.Enums.Enums;
using PelvaZo.Tray.Interfaces;
using System.Linq;
using ConnectionRule = PelvaZo.Services.Dto.ConnectionRule;
using static Draberia.UI.Notification.NotificationPopup;
using IVPNService = PelvaZo.Services.Interfaces.IVPNService;

namespace PelvaZo.ViewModels;

public class VPNSettingsViewModel : BindableBase, INavigationAware
{
    private readonly IEventAggregator _eventAggregator;
    private DelegateCommand _configureConnectionRulesCommand;
    private DelegateCommand _configureAlternateDNSCommand;
    private DelegateCommand _clearAlternateDNSCommand;
    private DelegateCommand _restoreDefaultSettingsCommand;
    private readonly IVPNService _vpnService;
    private readonly IDialogService _dialogService;
    private readonly ILicenseService _licenseService;
    private List<string> _availableTunnelDrivers = null;
    private readonly IPoliciesService _policiesService;
    private string _connectionRulesStatus = null;
    /// <summary>
    /// Maps each driver type to its position in the tunnel driver selection. TunnelDriverIndex
    /// reads this map forward and its setter searches it by value, so these positions are the
    /// indexes the view's selection works in. A driver type the service reports that is missing
    /// from the map throws KeyNotFoundException in the getter.
    /// </summary>
    private readonly Dictionary<_VPNDriverType, int> _driverTypeIndexes = new Dictionary<_VPNDriverType, int>()
    {
        { _VPNDriverType.VPNDRIVERTYPE_WIREGUARD_NT, 0 },
        { _VPNDriverType.VPNDRIVERTYPE_WIREGUARD_NAT, 1 }
    };
    /// <summary>
    /// Both flags are set only by SetConnectionState; both false means the service reported neither
    /// connecting nor disconnecting.
    /// </summary>
    private bool _isConnecting = false;
    private bool _isDisconnecting = false;

    public VPNSettingsViewModel(IEventAggregator eventAggregator,
        IVPNService vpnService, IDialogService dialogService, ILicenseService licenseService, IPoliciesService policiesService)
    {
        _eventAggregator = eventAggregator;
        _vpnService = vpnService;
        _dialogService = dialogService;
        _licenseService = licenseService;
        _policiesService = policiesService;
    }

    /// <summary>
    /// Every subscription here has a matching removal in OnNavigatedFrom; adding one without the
    /// other would leave a handler attached after the page is left, or attach it twice on the next
    /// visit.
    /// </summary>
    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        _vpnService.DNSServerOverrideChanged += OnDNSServerOverrideChanged;
        _vpnService.VPNDriverTypeChanged += OnVPNDriverTypeChanged;
        _vpnService.AutoConnectChanged += OnAutoConnectChanged;
        _vpnService.AutoConnectInsecureNetworksChanged += OnAutoConnectInsecureNetworksChanged;
        _vpnService.AllowLocalTrafficChanged += OnAllowLocalTrafficChanged;
        _vpnService.KillSwitchEnabledChanged += OnKillSwitchEnabledChanged;
        _vpnService.ConnectionRulesListChanged += OnConnectionRulesListChanged;
        _vpnService.ConnectionStateChanged += OnConnectionStateChanged;
        _licenseService.HasVPNFeaturesChanged += OnHasVPNFeaturesChanged;
        // These three values live in view-model fields rather than passing through to the service,
        // so they are loaded on each arrival; the rules status and connection flags are then kept
        // current by their handlers.
        AvailableTunnelDrivers = _vpnService.GetAvailableTunnelDrivers();
        ConnectionRulesStatus = GetConnectionRulesStatus();
        SetConnectionState(_vpnService.ConnectionState);
    }

    /// <summary>
    /// Returning true lets Prism reuse this existing instance for every navigation request to the
    /// page instead of creating a new one.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
        _vpnService.DNSServerOverrideChanged -= OnDNSServerOverrideChanged;
        _vpnService.VPNDriverTypeChanged -= OnVPNDriverTypeChanged;
        _vpnService.AutoConnectChanged -= OnAutoConnectChanged;
        _vpnService.AutoConnectInsecureNetworksChanged -= OnAutoConnectInsecureNetworksChanged;
        _vpnService.AllowLocalTrafficChanged -= OnAllowLocalTrafficChanged;
        _vpnService.KillSwitchEnabledChanged -= OnKillSwitchEnabledChanged;
        _vpnService.ConnectionRulesListChanged -= OnConnectionRulesListChanged;
        _vpnService.ConnectionStateChanged -= OnConnectionStateChanged;
        _licenseService.HasVPNFeaturesChanged -= OnHasVPNFeaturesChanged;
    }

    /// <summary>
    /// Each command is created on first read and cached in its backing field, so the view always
    /// binds to the same instance.
    /// </summary>
    public DelegateCommand ConfigureConnectionRulesCommand => _configureConnectionRulesCommand ?? (_configureConnectionRulesCommand = new DelegateCommand(ExecuteConfigureConnectionRulesCommand));
    public DelegateCommand ConfigureAlternateDNSCommand => _configureAlternateDNSCommand ?? (_configureAlternateDNSCommand = new DelegateCommand(ExecuteConfigureAlternateDNSCommand));
    public DelegateCommand ClearAlternateDNSCommand => _clearAlternateDNSCommand ?? (_clearAlternateDNSCommand = new DelegateCommand(ExecuteClearAlternateDNSCommand));
    public DelegateCommand RestoreDefaultSettingsCommand => _restoreDefaultSettingsCommand ?? (_restoreDefaultSettingsCommand = new DelegateCommand(ExecuteRestoreDefaultSettingsCommand));

    /// <summary>
    /// Read live from the license service; OnHasVPNFeaturesChanged raises its notification.
    /// </summary>
    public bool HasVPN => _licenseService.HasVPNFeatures;

    /// <summary>
    /// Has no backing field: the getter reads the service and the value shown follows
    /// AutoConnectChanged.
    /// </summary>
    public bool IsAutoConnectOnLaunch
    {
        get { return _vpnService.AutoConnect; }
        set
        {
            // Only turning auto-connect off while the kill switch is on asks first; turning it on,
            // or off with the kill switch off, writes at once and relies on AutoConnectChanged for
            // the notification.
            if (value == false && IsKillSwitch)
            {
                var dialogParameters = new DialogParameters
                {
                    {"header", GetValue("SettingConflict")},
                    {"body", GetValue("SettingConfirmationMessage")},
                    {"buttonTextPrimary", GetValue("Ok")},
                    {"buttonTextSecondary", GetValue("Cancel")},
                    {"buttonResultPrimary", ButtonResult.OK},
                    {"buttonResultSecondary", ButtonResult.Cancel},
                    {"title", GetValue("SettingConflict")},
                    {"height", 280},
                    {"width", 460},
                    {"automationID", $"dialogVpnAutoConnectConfirmation"}
                };

                // On Cancel nothing is written, and the notification raised after the answer
                // snaps a bound checkbox back to the service value.
                _dialogService.ShowDialog("SimpleDialog", dialogParameters, r =>
                {
                    if (r.Result == ButtonResult.OK)
                    {
                        _vpnService.AutoConnect = value;
                    }
                    RaisePropertyChanged(nameof(IsAutoConnectOnLaunch));
                });
            }
            else
            {
                _vpnService.AutoConnect = value;
            }
        }
    }

    /// <summary>
    /// Plain pass-through; its notification comes only from the service's
    /// AutoConnectInsecureNetworksChanged event.
    /// </summary>
    public bool IsAutoConnectUntrustedNetworks
    {
        get { return _vpnService.AutoConnectInsecureNetworks; }
        set { _vpnService.AutoConnectInsecureNetworks = value; }
    }

    /// <summary>
    /// Plain pass-through; its notification comes only from the service's AllowLocalTrafficChanged
    /// event.
    /// </summary>
    public bool IsTrustLocalDevices
    {
        get { return _vpnService.AllowLocalTraffic; }
        set { _vpnService.AllowLocalTraffic = value; }
    }

    /// <summary>
    /// Only enabling the kill switch needs confirmation; disabling writes and notifies immediately.
    /// </summary>
    public bool IsKillSwitch
    {
        get { return _vpnService.KillSwitchEnabled; }
        set
        {
            if (value)
            {
                // The kill switch text is formatted with a blank-line separator as its placeholder
                // argument.
                var dialogParameters = new DialogParameters
                {
                    {"header", GetValue("SettingConfirmation")},
                    {"body", string.Format(GetValue("KillSwitchConfirmation"), "\n\n")},
                    {"buttonTextPrimary", GetValue("Ok")},
                    {"buttonTextSecondary", GetValue("Cancel")},
                    {"buttonResultPrimary", ButtonResult.OK},
                    {"buttonResultSecondary", ButtonResult.Cancel},
                    {"title", GetValue("KillSwitchActivation")},
                    {"height", 280},
                    {"width", 460},
                    {"automationID", $"dialogVpnKillSwitchConfirmation"}
                };

                _dialogService.ShowDialog("SimpleDialog", dialogParameters, r =>
                {
                    if (r.Result == ButtonResult.OK)
                    {
                        _vpnService.KillSwitchEnabled = value;
                    }
                    // Raised on Cancel too. This notification also fires if the service raises
                    // KillSwitchEnabledChanged, so the view may be notified twice.
                    RaisePropertyChanged(nameof(IsKillSwitch));
                });
            }
            else
            {
                _vpnService.KillSwitchEnabled = value;
                // Notified here at once, in addition to any KillSwitchEnabledChanged the service
                // raises.
                RaisePropertyChanged(nameof(IsKillSwitch));
            }
        }
    }

    /// <summary>
    /// A null or empty override reads as the localized NotConfigured text, otherwise as the
    /// override itself. The setter writes the raw value, so the clear command's "" reads back as
    /// NotConfigured.
    /// </summary>
    public string AlternateDnsStatus
    {
        get
        {
            if (string.IsNullOrEmpty(_vpnService.DNSServerOverride))
            {
                return GetValue("NotConfigured");
            }
            return _vpnService.DNSServerOverride;
        }
        set { _vpnService.DNSServerOverride = value; }
    }

    /// <summary>
    /// Cached summary recomputed by GetConnectionRulesStatus on arrival and on rule list changes;
    /// SetProperty notifies only when the text differs.
    /// </summary>
    public string ConnectionRulesStatus
    {
        get => _connectionRulesStatus;
        set => SetProperty(ref _connectionRulesStatus, value);
    }

    public bool IsConnecting
    {
        get => _isConnecting;
        set => SetProperty(ref _isConnecting, value);
    }
    public bool IsDisconnecting
    {
        get => _isDisconnecting;
        set => SetProperty(ref _isDisconnecting, value);
    }

    /// <summary>
    /// The mode's numeric value doubles as the list index and any int is cast back to the enum as
    /// is, so the view's list order must follow the enum's values. Nothing here raises this
    /// property's notification except restoring defaults.
    /// </summary>
    public int ConnectionModeIndex
    {
        get
        {
            return unchecked((int)_vpnService.ConnectionMode);
        }
        set
        {
            _vpnService.ConnectionMode = (_VPNConnectionMode)value;
        }
    }

    public int TunnelDriverIndex
    {
        get
        {
            // The displayed index updates when the service raises VPNDriverTypeChanged and after
            // the answer to the NT driver confirmation, so a refusal snaps the list back.
            return _driverTypeIndexes[_vpnService.VPNDriverType];
        }
        set
        {
            // Reverse lookup by position: 1 gives WIREGUARD_NAT, written straight away; 0 gives
            // WIREGUARD_NT, which asks first. First throws InvalidOperationException when no entry
            // has the value, for example -1 or 2.
            var selectedDriverType = _driverTypeIndexes.First(x => x.Value == value).Key;
            if (selectedDriverType == _VPNDriverType.VPNDRIVERTYPE_WIREGUARD_NT)
            {
                var dialogParameters = new DialogParameters
                {
                    {"header", GetValue("WireGuardNTConfirmation")},
                    {"body", string.Format(GetValue("WireGuardNTConfirmationBody"), "\n\n")},
                    {"buttonTextPrimary", GetValue("Ok")},
                    {"buttonTextSecondary", GetValue("Cancel")},
                    {"buttonResultPrimary", ButtonResult.OK},
                    {"buttonResultSecondary", ButtonResult.Cancel},
                    {"title", GetValue("WireGuardNTConfirmation")},
                    {"height", 280},
                    {"width", 460},
                    {"automationID", $"dialogVpnWireGuardNTConfirmation"}
                };

                _dialogService.ShowDialog("SimpleDialog", dialogParameters, r =>
                {
                    if (r.Result == ButtonResult.OK)
                    {
                        _vpnService.VPNDriverType = selectedDriverType;
                    }
                    RaisePropertyChanged(nameof(TunnelDriverIndex));
                });
            }
            else
            {
                // The NAT driver is written without a dialog; the view updates through
                // VPNDriverTypeChanged.
                _vpnService.VPNDriverType = selectedDriverType;
            }
        }
    }

    public List<string> AvailableTunnelDrivers
    {
        get => _availableTunnelDrivers;
        set => SetProperty(ref _availableTunnelDrivers, value);
    }

    /// <summary>
    /// Uses the same emptiness test as AlternateDnsStatus, so the clear button appears only while
    /// an actual address is shown; notified from OnDNSServerOverrideChanged.
    /// </summary>
    public bool IsClearVisible => !string.IsNullOrEmpty(_vpnService.DNSServerOverride);

    /// <summary>
    /// Ignores the passed list and recounts through the service.
    /// </summary>
    private void OnConnectionRulesListChanged(List<ConnectionRule> c)
    {
        ConnectionRulesStatus = GetConnectionRulesStatus();
    }

    /// <summary>
    /// Both properties derive from DNSServerOverride, so a single change must notify both.
    /// </summary>
    private void OnDNSServerOverrideChanged(string value)
    {
        RaisePropertyChanged(nameof(AlternateDnsStatus));
        RaisePropertyChanged(nameof(IsClearVisible));
    }
    private void OnKillSwitchEnabledChanged(bool value)
    {
        RaisePropertyChanged(nameof(IsKillSwitch));
    }
    private void OnAllowLocalTrafficChanged(bool value)
    {
        RaisePropertyChanged(nameof(IsTrustLocalDevices));
    }

    private void OnAutoConnectInsecureNetworksChanged(bool value)
    {
        RaisePropertyChanged(nameof(IsAutoConnectUntrustedNetworks));
    }

    private void OnAutoConnectChanged(bool value)
    {
        RaisePropertyChanged(nameof(IsAutoConnectOnLaunch));
    }

    private void OnVPNDriverTypeChanged(_VPNDriverType value)
    {
        RaisePropertyChanged(nameof(TunnelDriverIndex));
    }

    /// <summary>
    /// Traced: 0 rules gives NotConfigured, 1 gives ItemAdded formatted with 1, 5 gives ItemsAdded
    /// formatted with 5. The ?? "" keeps string.Format from receiving a null format string, which
    /// would throw ArgumentNullException, when a translation is missing.
    /// </summary>
    private string GetConnectionRulesStatus()
    {
        int ruleCount = _vpnService.ConnectionRules.Count;
        return ruleCount switch
        {
            0 => GetValue("NotConfigured"),
            1 => string.Format(GetValue("ItemAdded") ?? "", ruleCount),
            _ => string.Format(GetValue("ItemsAdded") ?? "", ruleCount)
        };
    }

    private void ExecuteConfigureConnectionRulesCommand()
    {
        // Only publishes the request with no payload; showing the rules modal is left to the
        // event's subscribers.
        _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.VPNConnectionRules_Require, null);
    }

    private void ExecuteConfigureAlternateDNSCommand()
    {
        // Passes the current override as "Ip" so the modal can start from it; the value may be
        // null or empty.
        _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(SecondaryModalType.AddAlternativeDNS,
            new NavigationParameters { { "Ip", _vpnService.DNSServerOverride } });
    }

    private void ExecuteClearAlternateDNSCommand()
    {
        var dialogParameters = new DialogParameters
        {
            {"header", GetValue("DeleteItemConfirmation")},
            {"body", GetValue("DeleteItemConfirmationBody")},
            {"buttonTextPrimary", GetValue("Delete")},
            {"buttonTextSecondary", GetValue("Cancel")},
            {"buttonResultPrimary", ButtonResult.OK},
            {"buttonResultSecondary", ButtonResult.Cancel},
            {"title", GetValue("DeleteItemConfirmation")},
            {"height",210},
            {"width",460},
            {"automationID", $"dialogDeleteItemConfirmation"}
        };

        // Only OK clears, by writing "" through AlternateDnsStatus; the view then updates from
        // DNSServerOverrideChanged.
        _dialogService.ShowDialog("SimpleDialog", dialogParameters, r =>
        {
            if (r.Result == ButtonResult.OK)
            {
                AlternateDnsStatus = "";
            }
        });
    }

    /// <summary>
    /// The lock is checked before anything else, so a locked area never reaches the reset
    /// confirmation.
    /// </summary>
    private void ExecuteRestoreDefaultSettingsCommand()
    {
        // Refused while the VPN settings area stays locked.
        if (TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)TamperProtectionArea.PreferencesVPN))
        {
            return;
        }
        var dialogParameters = new DialogParameters
        {
            {"header", GetValue("ResetSettingsConfirmationTitle")},
            {"body", GetValue("ResetVPNSettingsConfirmationContent")},
            {"buttonTextPrimary", GetValue("Confirm")},
            {"buttonTextSecondary", GetValue("Cancel")},
            {"buttonResultPrimary", ButtonResult.Yes},
            {"buttonResultSecondary", ButtonResult.Cancel},
            {"title", GetValue("ResetSettingsConfirmationTitle")},
            {"height", 230},
            {"width", 460},
            {"automationID", $"dialogRestoreDefaultVpnSettingsConfirmation"}
        };

        _dialogService.ShowDialog("SimpleDialog", dialogParameters, r =>
        {
            // Compares with Yes, not OK, because this dialog's primary button was set to return
            // ButtonResult.Yes.
            if (r.Result == ButtonResult.Yes)
            {
                // Writes each default straight to the service, bypassing the property setters, so
                // none of their confirmation dialogs appear, not even for the NT driver. The
                // booleans and DNS refresh through service events; mode and driver are notified
                // explicitly below.
                _vpnService.AutoConnect = false;
                _vpnService.AutoConnectInsecureNetworks = false;
                _vpnService.AllowLocalTraffic = true;
                _vpnService.KillSwitchEnabled = false;
                _vpnService.DNSServerOverride = "";
                _vpnService.ConnectionMode = _VPNConnectionMode.VPN_MODE_DEFAULT;
                _vpnService.VPNDriverType = _VPNDriverType.VPNDRIVERTYPE_WIREGUARD_NT;
                RaisePropertyChanged(nameof(ConnectionModeIndex));
                RaisePropertyChanged(nameof(TunnelDriverIndex));
                // Removes the rules one at a time through the service; any
                // ConnectionRulesListChanged it raises refreshes the status text.
                foreach (var rule in _vpnService.ConnectionRules)
                {
                    _vpnService.RemoveConnectionRule(rule);
                }
            }
        });
    }

    /// <summary>
    /// Connecting sets only IsConnecting and disconnecting sets only IsDisconnecting; both are
    /// cleared only by any other state. Traced: Disconnecting followed directly by Connecting
    /// leaves both true until a third state arrives.
    /// </summary>
    private void SetConnectionState(_VPNConnectionState state)
    {
        switch (state)
        {
            case _VPNConnectionState.VPN_CONNECTION_DISCONNECTING:
                IsDisconnecting = true;
                break;
            case _VPNConnectionState.VPN_CONNECTION_CONNECTING:
                IsConnecting = true;
                break;
            default:
                IsConnecting = false;
                IsDisconnecting = false;
                break;
        }
    }
    /// <summary>
    /// The status code is not used; only the state drives the flags.
    /// </summary>
    private void OnConnectionStateChanged(_VPNConnectionState state, _VPNStatusCode code)
    {
        SetConnectionState(state);
    }

    /// <summary>
    /// Forwards the license change as a HasVPN notification so the bound view re-reads it.
    /// </summary>
    private void OnHasVPNFeaturesChanged(bool value)
    {
        RaisePropertyChanged(nameof(HasVPN));
    }
}
