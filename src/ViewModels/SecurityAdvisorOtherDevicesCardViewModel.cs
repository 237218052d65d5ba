/*
 * Drives a dashboard card that lists the user's other devices and offers add-device, refresh and
 * buy actions. On the first navigation it shows the service's cached device list at once, then
 * replaces it with the result of a fresh request. A null result sets NoConnection and leaves the
 * previous list in place. A refresh is started by publishing a request event, and it ends when the
 * completed event arrives, which hides the refresh button and clears IsRefreshing. Seat counts
 * from the service's last volume info decide which secondary modal the add-device command opens,
 * and a premium license change re-evaluates the plan and promo flags and reloads everything.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PelvaZo.Core;
using PelvaZo.Core.Interfaces;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels
{
    public class SecurityAdvisorOtherDevicesCardViewModel : BindableBase, INavigationAware
    {
        #region Variables
        private readonly IEventAggregator _eventAggregator;
        private readonly ISecurityAdvisorService _securityAdvisorService;
        private readonly ILicenseService _licenseService;
        private readonly IPoliciesService _policiesService;
        private readonly IDialogService _dialogService;
        private readonly IOSFacilities _osFacilities;
        private readonly ICartUrlService _cartUrlService;
        private readonly IAmplitudeService _amplitudeService;
        private DelegateCommand<string> _cardClickedCommand;
        private DelegateCommand<string> _addDeviceCommand;
        private DelegateCommand<string> _refreshCommand;
        private DelegateCommand<string> _seeProtectionPlansCommand;
        private ObservableCollection<SecurityAdvisorDevice> _otherDevices;
        private bool _noConnection;
        /// <summary>
        /// Seat counts are copied from the service's LastDevicesVolumeInfo in UpdateOtherDevices.
        /// They stay 0 until volume info with a Total arrives, and they keep their old values when
        /// a later update has no Total.
        /// </summary>
        private int _totalVolumeAvailable = 0;
        private int _totalVolumePurchased = 0;
        /// <summary>
        /// Prefix for this card's telemetry sources and the navigationSource sent with the modals
        /// it opens.
        /// </summary>
        private readonly string _rootTelemetry = "TrustedAdvisorOtherDevicesCard";
        /// <summary>
        /// Set by the first OnNavigatedTo, so later navigations back to the card do not start
        /// another load.
        /// </summary>
        private bool _firstLoad;
        /// <summary>
        /// Turned on by ShowRefreshSeatsEvent and off only when a refresh completes.
        /// </summary>
        private bool _showRefreshButton;
        /// <summary>
        /// True from the moment a refresh is requested until the completed event arrives.
        /// </summary>
        private bool _isRefreshing;
        #endregion

        #region Constructor
        public SecurityAdvisorOtherDevicesCardViewModel(
            IEventAggregator eventAggregator,
            ISecurityAdvisorService securityAdvisorService,
            ILicenseService licenseService,
            IPoliciesService policiesService,
            IDialogService dialogService,
            IOSFacilities osFacilities,
            ICartUrlService cartUrlService,
            IAmplitudeService amplitudeService)
        {
            _eventAggregator = eventAggregator;
            _securityAdvisorService = securityAdvisorService;
            _licenseService = licenseService;
            _policiesService = policiesService;
            _dialogService = dialogService;
            _osFacilities = osFacilities;
            _cartUrlService = cartUrlService;
            _amplitudeService = amplitudeService;

            // subscriptions
            _licenseService.LicenseStatePremiumChanged += async _ =>
            {
                // Both flags are computed from the license service on every get, so raising change
                // notifications is enough to re-evaluate them. The device list and seat counts are
                // then reloaded.
                RaisePropertyChanged(nameof(ShowProtectionPlans));
                RaisePropertyChanged(nameof(ShowPromotionalMessage));
                await InitAsync();
            };
            _securityAdvisorService.ConnectionStateChanged += OnConnectionStateChanged;
            // The completed event carries the refreshed list, which can be null. Both handlers set
            // bound properties, so they are marshalled to the UI thread.
            _eventAggregator.GetEvent<SecurityAdvisorRefreshMyDevicesCompleted>().Subscribe(OnRefreshCompleted, ThreadOption.UIThread);
            _eventAggregator.GetEvent<ShowRefreshSeatsEvent>().Subscribe(OnShowRefreshSeatsEvent, ThreadOption.UIThread);
        }

        /// <summary>
        /// Inits the viewmodel on first load
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Only the first navigation loads data; later ones keep the current list until a
            // refresh or a license change.
            if (_firstLoad)
            {
                return;
            }
            _firstLoad = true;
            await InitAsync();
        }

        /// <summary>
        /// Decides if this viewmodel is the correct target
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Executes when the viewmodel is navigated from
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
        #endregion

        #region Getter&Setters
        public DelegateCommand<string> CardClickedCommand
        {
            // Commands are created on first access and reused afterwards, so the bindings always
            // see the same instance.
            get { return _cardClickedCommand ?? (_cardClickedCommand = new DelegateCommand<string>(ExecuteCardClickedCommand)); }
        }
        public DelegateCommand<string> AddDeviceCommand
        {
            get { return _addDeviceCommand ?? (_addDeviceCommand = new DelegateCommand<string>(ExecuteAddDeviceCommand)); }
        }
        public DelegateCommand<string> RefreshCommand
        {
            get { return _refreshCommand ?? (_refreshCommand = new DelegateCommand<string>(ExecuteRefreshCommand)); }
        }

        public DelegateCommand<string> SeeProtectionPlansCommand
        {
            get { return _seeProtectionPlansCommand ?? (_seeProtectionPlansCommand = new DelegateCommand<string>(ExecuteSeeProtectionPlans)); }
        }

        public ObservableCollection<SecurityAdvisorDevice> OtherDevices
        {
            get => _otherDevices;
            set
            {
                SetProperty(ref _otherDevices, value);
                // ShowPromotionalMessage depends on the list being empty, so it must be
                // re-notified whenever the collection is replaced.
                RaisePropertyChanged(nameof(ShowPromotionalMessage));
            }
        }

        public bool NoConnection
        {
            get => _noConnection;
            set => SetProperty(ref _noConnection, value);
        }

        public bool ShowRefreshButton
        {
            get => _showRefreshButton;
            set => SetProperty(ref _showRefreshButton, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        public bool ShowProtectionPlans
        {
            get
            {
                // A Plus trial hides the plans whatever the premium license state is.
                if (_licenseService.IsPlusTrial)
                    return false;
                switch (_licenseService.LicenseStatePremium)
                {
                    case Draberia.Protection.Interop._LicenseStateEnum.LicenseStatePremiumValid:
                    case Draberia.Protection.Interop._LicenseStateEnum.LicenseStatePremiumExpiredWithin15Days:
                    case Draberia.Protection.Interop._LicenseStateEnum.LicenseStatePremiumExpired:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// True when the plans are shown, or when OtherDevices is null or empty. For example, with
        /// no premium license and two devices it is false; with no premium license and zero devices
        /// it is true.
        /// </summary>
        public bool ShowPromotionalMessage => ShowProtectionPlans || OtherDevices?.Any() != true;

        public IPoliciesService PoliciesService => _policiesService;
        #endregion

        #region Commands

        /// <summary>
        /// Get Holocron Data asynchronously
        /// </summary>
        private async Task InitAsync()
        {
            // The cached list is shown before the await, so the card has content while the request
            // is in flight.
            OtherDevices = new ObservableCollection<SecurityAdvisorDevice>(_securityAdvisorService.LastDevices);
            UpdateOtherDevices(await _securityAdvisorService.RequestSecurityAdvisorMyDevicesFromHolocron());
        }

        /// <summary>
        /// Updates UI of other devices list
        /// </summary>
        private void UpdateOtherDevices(List<SecurityAdvisorDevice> devices)
        {
            // A null list is treated as a failed request: the previous list stays visible and the
            // card is greyed out.
            if (devices == null)
            {
                NoConnection = true;
            }
            else
            {
                OtherDevices = new ObservableCollection<SecurityAdvisorDevice>(devices);
                NoConnection = false;
            }

            // Volume info is read from the service after the request, so it reflects whatever the
            // service stored last, even when devices is null.
            if (_securityAdvisorService.LastDevicesVolumeInfo?.Total != null)
            {
                _totalVolumeAvailable = _securityAdvisorService.LastDevicesVolumeInfo.Total.Available;
                _totalVolumePurchased = _securityAdvisorService.LastDevicesVolumeInfo.Total.Purchased;
            }
            // Makes bindings re-read the list also on the null path, where the OtherDevices setter
            // was not called.
            RaisePropertyChanged(nameof(OtherDevices));
        }

        /// <summary>
        /// When you click on the component: open the Other Devices page in the modal
        /// </summary>
        private void ExecuteCardClickedCommand(string automationId)
        {
            // Display the primary modal with the Other Devices tab
            _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.SecurityAdvisor, new NavigationParameters {
                {"tab", Enums.Enums.SecurityAdvisorTab.OtherDevices},
                {"navigationSource", _rootTelemetry}
            });
        }

        /// <summary>
        /// When you click on the add other devices button
        /// </summary>
        private void ExecuteAddDeviceCommand(string automationId)
        {
            // For example, 0 available with 3 purchased opens AddSeat, and 2 available opens
            // SelectOS. When both are 0, or available is 0 and purchased is negative, nothing
            // happens.
            if (_totalVolumeAvailable == 0 && _totalVolumePurchased > 0)
            {
                _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(SecondaryModalType.AddSeat, new NavigationParameters
                {
                    {"navigationSource", _rootTelemetry}
                });
            }
            else if (_totalVolumeAvailable > 0)
            {
                _eventAggregator.GetEvent<DisplaySecondaryModalEvent>()
                    .Publish(SecondaryModalType.SelectOS, null);
            }
        }

        /// <summary>
        /// Refreshes other devices page
        /// </summary>
        private void ExecuteRefreshCommand(string automationId)
        {
            // IsRefreshing stays true until OnRefreshCompleted runs on the completed event.
            // Nothing here resets it if that event never arrives.
            IsRefreshing = true;
            _eventAggregator.GetEvent<SecurityAdvisorRefreshMyDevicesRequested>().Publish();
        }

        /// <summary>
        /// When a refresh is completed
        /// </summary>
        private void OnRefreshCompleted(List<SecurityAdvisorDevice> devices)
        {
            // The button is hidden before the list updates, so it stays hidden until the next
            // ShowRefreshSeatsEvent.
            ShowRefreshButton = false;
            IsRefreshing = false;
            UpdateOtherDevices(devices);
        }

        /// <summary>
        /// On request to show the refresh seats button
        /// </summary>
        private void OnShowRefreshSeatsEvent()
        {
            ShowRefreshButton = true;
        }

        /// <summary>
        /// Checks the connection state and greys out the UI
        /// </summary>
        private void OnConnectionStateChanged(SecurityAdvisorEnums.ConnectionState connectionState)
        {
            // Only DataNotAvailable and Failed grey out the card. Success and any other state
            // clear the flag.
            switch (connectionState)
            {
                case SecurityAdvisorEnums.ConnectionState.Success:
                    NoConnection = false;
                    break;
                case SecurityAdvisorEnums.ConnectionState.DataNotAvailable:
                case SecurityAdvisorEnums.ConnectionState.Failed:
                    NoConnection = true;
                    break;
                default:
                    NoConnection = false;
                    break;
            }
        }

        private void ExecuteSeeProtectionPlans(string automationId)
        {
            // The URL is opened in the OS and then logged. The telemetry source is the root name
            // joined to the automation id with a dot, for example
            // "TrustedAdvisorOtherDevicesCard.<automationId>".
            var url = _cartUrlService.BuildBuyAppUrl("mb5-otherdevices-seeprotectionplans");
            _osFacilities.OpenUrl(new Uri(url));
            _amplitudeService.AddEvent("Launch Cart", new AmplitudeEventProperties
            {
                Source = _rootTelemetry + "." + automationId,
                Url = url
            });
        }
        #endregion
    }
}
