/*
 * Mirrors the VPN service's connection state, selected servers, private IP and pause countdown
 * into bindable properties for a VPN card, and turns the card's commands into service calls or
 * published modal and navigation events. OnNavigatedTo subscribes to service, license and policy
 * events, then pulls the current state once so the card is right before any event arrives.
 * OnNavigatedFrom removes the same handlers. VPNConnectionStateChangedCallback drives the
 * connecting, connected, disconnecting and disconnected flags, and can trigger the IP-changed
 * popup or an error dialog. Pause state comes from the scheduled reconnect tick count read on
 * navigation, from pause requests with fixed durations, and from per-second countdown events.
 */
using PelvaZo.Core.Models.VPN;
using PelvaZo.Core.Enums;
using PelvaZo.Core.Events;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Services;
using PelvaZo.Services.Interfaces;
using PelvaZo.UICommon;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Draberia.Protection.Interop;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels;

/// <summary>
/// Prism view model whose state exists only between OnNavigatedTo and OnNavigatedFrom, because
/// event subscriptions are tied to those two calls.
/// </summary>
public class VPNCardViewModel : BindableBase, INavigationAware
{
    #region Private Fields
    /// <summary>
    /// Injected services, stored by the constructor; nothing subscribes to them until navigation.
    /// </summary>
    private readonly Prism.Events.IEventAggregator _eventAggregator;
    private readonly IVPNService _vpnService;
    private readonly Prism.Services.Dialogs.IDialogService _dialogService;
    private readonly ILicenseService _licenseService;
    private readonly IPoliciesService _policiesService;
    /// <summary>
    /// Backing fields for the state flags set together by VPNConnectionStateChangedCallback and the
    /// pause handlers.
    /// </summary>
    private bool _hasVPN;
    private bool _isVpnOn;
    private bool _isConnected;
    private bool _isDisconnected;
    private bool _isConnecting;
    private bool _isDisconnecting;
    private bool _isAutoConnecting;
    private bool _isKillSwitch;
    private bool _isPaused;
    private bool _isRerouting;
    private bool _isLoadingAnimation;
    private bool _hideActualIPAddress;
    private bool _showIpAddressPopup;
    private int _pauseSecondsRemaining;
    private string? _privateIP;
    private CityModel? _entryServer;
    private CityModel? _exitServer;
    /// <summary>
    /// Pin positions on the card's map, derived from the server cities whenever EntryServer or
    /// ExitServer gets a non-null value.
    /// </summary>
    private Point _exitServerLocation;
    private Point _entryServerLocation;
    /// <summary>
    /// Map size passed to UiUtils.GetVPNMapPinLocation to place both pins.
    /// </summary>
    private const double MAP_WIDTH = 178;
    private const double MAP_HEIGHT = 86;
    private DelegateCommand? _hideActualIPCommand;
    private DelegateCommand? _cardClickedCommand;
    private DelegateCommand? _connectCommand;
    private DelegateCommand? _changeServerCommand;
    private DelegateCommand? _settingsCommand;
    private DelegateCommand? _refreshServerCommand;
    /// <summary>
    /// Context current on the thread that runs the field initializers; ShowErrorDialog posts the
    /// dialog call through it with Send.
    /// </summary>
    private readonly SynchronizationContext? _uiContext = SynchronizationContext.Current;
    /// <summary>
    /// Pause lengths in seconds used as the countdown start for each VPNPauseType: 900 for 15
    /// minutes, 1800 for 30, 3600 for one hour.
    /// </summary>
    private readonly int _15MinInterval = 900;
    private readonly int _30MinInterval = 1800;
    private readonly int _1HourInterval = 3600;
    #endregion
    #region Constructor

    public VPNCardViewModel(Prism.Events.IEventAggregator eventAggregator, IVPNService vpnService, ILicenseService licenseService, Prism.Services.Dialogs.IDialogService dialogService, IPoliciesService policiesService)
    {
        _eventAggregator = eventAggregator;
        _vpnService = vpnService;
        _dialogService = dialogService;
        _licenseService = licenseService;
        _policiesService = policiesService;
    }
    #endregion

    #region INavigationAware Interface.
    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        // Each handler added here has a matching removal in OnNavigatedFrom; a missing removal
        // would leave a second copy attached after the next navigation, so every event would be
        // handled twice.
        _vpnService.PrivateIpAddressChanged += OnPrivateIpAddressChanged;
        _vpnService.SelectedServerRegionChanged += OnSelectedServerRegionChanged;
        _vpnService.ConnectionStateChanged += VPNConnectionStateChangedCallback;
        _vpnService.ReconnectScheduled += OnReconnectScheduled;
        _vpnService.PauseSecondElapsed += OnPauseSecondElapsed;
        _vpnService.PauseVPNRequested += OnPauseVPNRequested;
        _vpnService.LocationsChanged += OnLocationsChanged;
        _licenseService.HasVPNFeaturesChanged += OnHasVPNFeaturesChanged;
        _policiesService.DisplayLanguageChanged += OnLanguageChanged;
        // Replays the current state with an OK status, so the initial sync sets the flags without
        // ever opening an error dialog.
        VPNConnectionStateChangedCallback(_vpnService.ConnectionState, _VPNStatusCode.OK);
        SetCurrentLocation();
        // A non-zero tick count means a reconnect is scheduled, so the VPN is paused. Example:
        // scheduled 1,500,000 and TickCount 1,200,000 gives 300,000 ms, divided by 1000 with
        // truncation to 300 seconds.
        if (_vpnService.ScheduledReconnectTickCount != 0)
        {
            PauseSecondsRemaining = ((int)_vpnService.ScheduledReconnectTickCount - Environment.TickCount) / 1000;
            IsPaused = true;
            IsVpnOn = false;
        }
        PrivateIP = _vpnService.GetSystemIPAddress(_VPNIPAddressType.VPN_IPADDRESS_PRIVATE);
        IsKillSwitch = _vpnService.KillSwitchEnabled;
        HasVPN = _licenseService.HasVPNFeatures;
    }

    /// <summary>
    /// Returning true makes Prism reuse this instance for every navigation to the card.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
        _vpnService.PrivateIpAddressChanged -= OnPrivateIpAddressChanged;
        _vpnService.SelectedServerRegionChanged -= OnSelectedServerRegionChanged;
        _vpnService.ConnectionStateChanged -= VPNConnectionStateChangedCallback;
        _vpnService.ReconnectScheduled -= OnReconnectScheduled;
        _vpnService.PauseSecondElapsed -= OnPauseSecondElapsed;
        _vpnService.PauseVPNRequested -= OnPauseVPNRequested;
        _vpnService.LocationsChanged -= OnLocationsChanged;
        _licenseService.HasVPNFeaturesChanged -= OnHasVPNFeaturesChanged;
        _policiesService.DisplayLanguageChanged -= OnLanguageChanged;
    }

    #endregion

    #region Properties
    public bool HasVPN
    {
        get => _hasVPN;
        set => SetProperty(ref _hasVPN, value);
    }
    public bool IsVpnOn
    {
        get => _isVpnOn;
        set => SetProperty(ref _isVpnOn, value);
    }

    public bool IsConnected
    {
        get => _isConnected;
        // The PrivateIP getter reads IsConnected and IsRefreshAvailable has no backing field, so
        // both are re-announced whenever the connection flag actually changes.
        set => SetProperty(ref _isConnected, value, () =>
        {
            RaisePropertyChanged(nameof(PrivateIP));
            RaisePropertyChanged(nameof(IsRefreshAvailable));
        });
    }

    public bool IsDisconnected
    {
        get => _isDisconnected;
        set => SetProperty(ref _isDisconnected, value);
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

    public bool IsAutoConnecting
    {
        get => _isAutoConnecting;
        set => SetProperty(ref _isAutoConnecting, value);
    }

    public bool IsKillSwitch
    {
        get => _isKillSwitch;
        set => SetProperty(ref _isKillSwitch, value);
    }

    public bool IsPaused
    {
        get => _isPaused;
        set => SetProperty(ref _isPaused, value);
    }

    public bool IsRerouting
    {
        get => _isRerouting;
        set => SetProperty(ref _isRerouting, value);
    }

    public bool IsLoadingAnimation
    {
        get => _isLoadingAnimation;
        set => SetProperty(ref _isLoadingAnimation, value);
    }

    /// <summary>
    /// Read live from the service; bindings only refresh it through the notification raised by the
    /// IsConnected setter.
    /// </summary>
    public bool IsRefreshAvailable => _vpnService.IsRefreshAvailable;


    public bool HideActualIPAddress
    {
        get => _hideActualIPAddress;
        set => SetProperty(ref _hideActualIPAddress, value);
    }

    public bool ShowIpAddressPopup
    {
        get => _showIpAddressPopup;
        set => SetProperty(ref _showIpAddressPopup, value);
    }

    public string PrivateIP
    {
        // Not connected returns the translated "NotConnected" text. When connected, a stored value
        // equal to that text (set during connecting or disconnecting) shows as "-", and any other
        // stored address is returned as is.
        get
        {
            if (!IsConnected)
            {
                return TranslationService.GetValue("NotConnected");
            }
            else if (!string.Equals(_privateIP, TranslationService.GetValue("NotConnected")))
            {
                return _privateIP!;
            }
            return "-";
        }
        set
        {
            // Null, empty or whitespace input is stored as "-", so a blank address never reaches
            // the getter from this setter.
            if (string.IsNullOrWhiteSpace(value))
            {
                SetProperty(ref _privateIP, "-");
            }
            else
            {
                SetProperty(ref _privateIP, value);
            }
        }
    }

    public int PauseSecondsRemaining
    {
        get => _pauseSecondsRemaining;
        set => SetProperty(ref _pauseSecondsRemaining, value);
    }

    public CityModel? EntryServer
    {
        get => _entryServer;
        set
        {
            // The pin location is recomputed only for a non-null city; assigning null keeps the
            // previous pin location.
            SetProperty(ref _entryServer, value);
            if (_entryServer != null)
            {
                EntryServerLocation = UiUtils.GetVPNMapPinLocation(_entryServer.Latitude, _entryServer.Longitude, MAP_WIDTH, MAP_HEIGHT);
            }
        }
    }
    public CityModel? ExitServer
    {
        get => _exitServer;
        set
        {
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
    #endregion Properties

    #region Commands
    /// <summary>
    /// Commands are created on first read and cached, so every binding gets the same instance.
    /// </summary>
    public DelegateCommand SettingsCommand =>
     _settingsCommand ?? (_settingsCommand = new DelegateCommand(ExecuteSettingsCommand));

    public DelegateCommand CardClickedCommand =>
     _cardClickedCommand ?? (_cardClickedCommand = new DelegateCommand(ExecuteCardClickedCommand));

    public DelegateCommand ConnectCommand =>
     _connectCommand ?? (_connectCommand = new DelegateCommand(ExecuteConnectCommand));

    public DelegateCommand ChangeServerCommand =>
     _changeServerCommand ?? (_changeServerCommand = new DelegateCommand(ExecuteChangeServerCommand));

    public DelegateCommand HideActualIPCommand =>
   _hideActualIPCommand ?? (_hideActualIPCommand = new DelegateCommand(ExecuteHideActualIPCommand));

    public DelegateCommand RefreshServerCommand =>
   _refreshServerCommand ?? (_refreshServerCommand = new DelegateCommand(ExecuteRefreshServerCommand));
    #endregion Commands

    #region Callbacks
    private void OnHasVPNFeaturesChanged(bool hasVPN)
    {
        HasVPN = hasVPN;
    }

    /// <summary>
    /// Re-raises notifications for the two state flags without changing their values, so anything
    /// bound to them refreshes after a language switch.
    /// </summary>
    private void OnLanguageChanged(string languageCode)
    {
        RaisePropertyChanged(nameof(IsConnected));
        RaisePropertyChanged(nameof(IsDisconnected));
    }

    private void ExecuteConnectCommand()
    {
        // A connect in progress counts as on, so pressing during connecting disconnects.
        // IsDisconnecting is set before the service call so the card reflects it before the
        // service's state callback arrives.
        if (!IsConnected && !IsConnecting)
        {
            _vpnService.Connect();
        }
        else
        {
            IsDisconnecting = true;
            _vpnService.Disconnect();
        }
    }

    private void ExecuteChangeServerCommand()
    {
        // Opens the same VPN panel modal as a click on the card.
        _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.VPNPanel, null);
    }

    private void ExecuteSettingsCommand()
    {
        // Navigates to the VPN settings page only when TamperProtectionLock returns false; a true
        // result stops navigation.
        if (!TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)TamperProtectionArea.PreferencesVPN))
        {
            _eventAggregator.GetEvent<MainContentRegionNavigationRequested>().Publish(IMainContentRegionNavigationParams.Settings(SettingsPage.VPN));
        }
    }

    private void ExecuteCardClickedCommand()
    {
        _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.VPNPanel, null);
    }

    private void ExecuteHideActualIPCommand()
    {
        HideActualIPAddress = !HideActualIPAddress;
    }

    private void ExecuteRefreshServerCommand()
    {
        // Setting IsRerouting marks this reconnect, so the next CONNECTED callback shows the
        // IP-changed popup.
        _vpnService.RefreshServer();
        ShowIpAddressPopup = false;
        IsRerouting = true;
    }

    private void OnLocationsChanged()
    {
        SetCurrentLocation();
    }

    private void VPNConnectionStateChangedCallback(_VPNConnectionState newState, _VPNStatusCode statusCode)
    {
        // States not listed here leave every property unchanged. The connecting branch leaves
        // IsDisconnecting and IsRerouting as they were.
        switch (newState)
        {
            case _VPNConnectionState.VPNCONNECTION_CONNECTED:
                // Read before IsRerouting is cleared a few lines below; in the reverse order the
                // popup would never show.
                if (IsRerouting)
                {
                    HandleIpAddressChangedPopup();
                }
                IsLoadingAnimation = false;
                IsDisconnecting = false;
                IsConnecting = false;
                IsConnected = true;
                IsDisconnected = false;
                IsVpnOn = true;
                IsPaused = false;
                IsRerouting = false;
                if (IsAutoConnecting)
                {
                    IsAutoConnecting = false;
                }
                break;
            case _VPNConnectionState.VPNCONNECTION_CONNECTING:
                IsLoadingAnimation = true;
                IsVpnOn = true;
                IsConnected = false;
                IsConnecting = true;
                IsDisconnected = false;
                IsPaused = false;
                PrivateIP = TranslationService.GetValue("NotConnected");
                break;
            case _VPNConnectionState.VPNCONNECTION_DISCONNECTING:
                IsLoadingAnimation = true;
                IsConnected = false;
                IsConnecting = false;
                IsDisconnecting = true;
                IsDisconnected = false;
                IsRerouting = false;
                PrivateIP = TranslationService.GetValue("NotConnected");
                break;
            case _VPNConnectionState.VPNCONNECTION_DISCONNECTED:
            // Forced and normal disconnects are handled the same way. An error dialog follows only
            // when VPN features are licensed and the status is not OK.
            case _VPNConnectionState.VPNCONNECTION_DISCONNECTED_FORCED:
                IsLoadingAnimation = false;
                IsDisconnecting = false;
                IsConnecting = false;
                IsAutoConnecting = false;
                IsConnected = false;
                IsVpnOn = false;
                IsRerouting = false;
                IsDisconnected = true;
                if (HasVPN && statusCode != _VPNStatusCode.OK)
                {
                    ShowErrorDialog(statusCode);
                }
                break;
        }
    }

    private void ShowErrorDialog(_VPNStatusCode statusCode)
    {
        // Status codes without a case below leave these texts empty, and the check before showing
        // skips the dialog. For example, a disconnect with an unlisted code only updates the
        // flags.
        string dialogContent1 = "";
        string dialogContent2 = "";
        string automationId = "";
        switch (statusCode)
        {
            case _VPNStatusCode.VPN_SERVICE_ERROR_VPN_AIRHOLE_AR:
                dialogContent1 = TranslationService.GetValue("ConnectionIssue");
                dialogContent2 = TranslationService.GetValue("DisconnectedAnotherVPN");
                automationId = "dialogDisconnectedAnotherVpnError";
                break;
            case _VPNStatusCode.VPN_SERVICE_ERROR_NO_INET_CONN:
            case _VPNStatusCode.VPN_SERVICE_ERROR:
                dialogContent1 = TranslationService.GetValue("ConnectionIssue");
                dialogContent2 = TranslationService.GetValue("DisconnectedError");
                automationId = "dialogDisconnectedError";
                break;
            case _VPNStatusCode.VPN_SERVICE_CANTCONNECT:
                dialogContent1 = TranslationService.GetValue("VpnServiceError");
                dialogContent2 = TranslationService.GetValue("VpnServiceErrorBody");
                automationId = "dialogVpnServiceError";
                break;
            case _VPNStatusCode.VPN_SERVICE_ERROR_BASE_URL:
                dialogContent1 = TranslationService.GetValue("VosRegistrationServerError");
                dialogContent2 = TranslationService.GetValue("VosRegistrationServerErrorBody");
                automationId = "dialogVosRegistrationError";
                break;
        }
        var parameters = new DialogParameters
        {
            { "header", dialogContent1 },
            { "body", dialogContent2 },
            { "buttonTextPrimary", TranslationService.GetValue("Ok") },
            { "buttonResultPrimary", ButtonResult.OK },
            { "title", TranslationService.GetValue("VpnError") },
            { "height", 240 },
            { "width", 460 },
            { "showSecondaryButton", false},
            {"automationID", automationId}
        };

        if (!string.IsNullOrEmpty(dialogContent1) && !string.IsNullOrEmpty(dialogContent2))
        {
            // Send runs the dialog call synchronously on the captured context; the empty callback
            // ignores the button result.
            _uiContext!.Send(_ =>
            {
                _dialogService.ShowDialog("SimpleDialog", parameters, result =>
                {
                });
            }, null);
        }
    }

    private void OnPrivateIpAddressChanged(string ipAddress)
    {
        PrivateIP = ipAddress;
    }

    private void OnSelectedServerRegionChanged(string exitServer, string entryServer)
    {
        // The service passes the exit server first and the entry server second, the same order
        // SetCurrentLocation expects.
        SetCurrentLocation(exitServer, entryServer);
    }
    #endregion Callbacks
    #region Private Methods
    private void SetCurrentLocation()
    {
        // Pulls the selected region from the service, for navigation and for location list changes
        // where no names are passed in.
        _vpnService.GetSelectedRegion(out var exitServer, out var entryServer);
        SetCurrentLocation(exitServer, entryServer);
    }

    private void SetCurrentLocation(string exitServer, string entryServer)
    {
        // Each name is resolved to a city through the service; the property setters then move the
        // map pins.
        ExitServer = _vpnService.GetCityLocation(exitServer);
        EntryServer = _vpnService.GetCityLocation(entryServer);
    }

    private void HandleIpAddressChangedPopup()
    {
        // Shows the popup, waits about three seconds, and the continuation hides it whether or not
        // the delay completed normally.
        _ = Task.Run(async () =>
        {
            ShowIpAddressPopup = true;
            await Task.Delay(3000);
        }).ContinueWith(_ => ShowIpAddressPopup = false);
    }

    private void OnPauseVPNRequested(VPNPauseType pauseType)
    {
        // Sets the countdown start from the pause type. An unlisted type keeps the previous count
        // but still sets IsPaused.
        switch (pauseType)
        {
            case VPNPauseType.Pause15Min:
                PauseSecondsRemaining = _15MinInterval;
                break;
            case VPNPauseType.Pause30Min:
                PauseSecondsRemaining = _30MinInterval;
                break;
            case VPNPauseType.Pause1Hour:
                PauseSecondsRemaining = _1HourInterval;
                break;
        }
        IsPaused = true;
    }

    private void OnReconnectScheduled(ulong tickCountScheduled)
    {
        // Zero means the scheduled reconnect was cancelled. Only the pause is cleared; IsVpnOn is
        // left for the connection state callback.
        if (tickCountScheduled == 0)
        {
            IsPaused = false;
            return;
        }
        // A reconnect is pending, so the card shows paused with the VPN off until the countdown
        // ends.
        IsPaused = true;
        IsVpnOn = false;
    }

    private void OnPauseSecondElapsed(int secondsRemaining)
    {
        PauseSecondsRemaining = secondsRemaining;
        // When the countdown reaches zero the card switches back to on and leaves the paused
        // state.
        if (PauseSecondsRemaining == 0)
        {
            IsVpnOn = true;
            IsPaused = false;
        }
    }
    #endregion Private Methods
}
