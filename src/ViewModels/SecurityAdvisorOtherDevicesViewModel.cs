/*
 * Backs the full other-devices page, which shows a device list and a sentence summarising the
 * subscription's seats. Every navigation to the page logs a show event with its navigationSource
 * and reloads the data, and leaving the page logs a close event. Loading prefers the service's
 * cached LastDevices and only requests fresh data when the cache is empty; a null result also
 * falls back to the cache. Refresh completions published on the shared event update the same list,
 * and the add-device and protection-plans commands follow the same seat rules as the card.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PelvaZo.Core.Interfaces;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Interfaces;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using Draberia.Protection.Interop;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels
{
    public class SecurityAdvisorOtherDevicesViewModel : BindableBase, IAsyncNavigationAware
    {
        #region Variables
        private readonly IEventAggregator _eventAggregator;
        private readonly ISecurityAdvisorService _securityAdvisorService;
        private readonly ILicenseService _licenseService;
        private readonly IPoliciesService _policiesService;
        private readonly IAmplitudeService _amplitudeService;
        private readonly IDialogService _dialogService;
        private readonly ICartUrlService _cartUrlService;
        private readonly IOSFacilities _osFacilities;
        /// <summary>
        /// Prefix for telemetry sources and the navigationSource passed to the AddSeat modal.
        /// </summary>
        private readonly string _rootTelemetry = "TrustedAdvisorOtherDevicesPage";
        private DelegateCommand<string> _addDeviceCommand;
        private DelegateCommand<string> _seeProtectionPlansCommand;
        /// <summary>
        /// Seat counts copied from the service's volume info. They stay 0 until a Total is present,
        /// which makes DevicesInformation show the no-devices message.
        /// </summary>
        private int _totalVolumeAvailable = 0;
        private int _totalVolumePurchased = 0;
        #endregion

        #region Constructor
        public SecurityAdvisorOtherDevicesViewModel(
            IEventAggregator eventAggregator,
            ISecurityAdvisorService securityAdvisorService,
            ILicenseService licenseService,
            IPoliciesService policiesService,
            IAmplitudeService amplitudeService,
            IDialogService dialogService,
            ICartUrlService cartUrlService,
            IOSFacilities osFacilities)
        {
            _eventAggregator = eventAggregator;
            _securityAdvisorService = securityAdvisorService;
            _licenseService = licenseService;
            _policiesService = policiesService;
            _amplitudeService = amplitudeService;
            _dialogService = dialogService;
            _cartUrlService = cartUrlService;
            _osFacilities = osFacilities;

            // subscriptions
            _licenseService.LicenseStatePremiumChanged += async _ =>
            {
                RaisePropertyChanged(nameof(ShowProtectionPlans));
                await InitAsync();
            };
            // Refreshes requested elsewhere, for example from the card, also update this page, on
            // the UI thread.
            eventAggregator.GetEvent<SecurityAdvisorRefreshMyDevicesCompleted>().Subscribe(devices =>
            {
                UpdateOtherDevices(devices);
            }, ThreadOption.UIThread);
        }

        /// <summary>
        /// Inits the viewmodel each navigation
        /// </summary>
        public async Task OnNavigatedToAsync(NavigationContext navigationContext)
        {
            // A missing context, missing parameters or missing source is logged as an empty
            // string.
            var source = navigationContext?.Parameters?.GetValue<string>("navigationSource") ?? string.Empty;
            _amplitudeService.AddEvent("Show TrustedAdvisorOtherDevices", new AmplitudeEventProperties
            {
                Source = source
            });
            // Unlike the card, this reload runs on every navigation to the page.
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
        public Task OnNavigatedFromAsync(NavigationContext navigationContext)
        {
            _amplitudeService.AddEvent("Close TrustedAdvisorOtherDevices");
            return Task.CompletedTask;
        }
        #endregion

        #region Getter&Setters
        public DelegateCommand<string> AddDeviceCommand
        {
            get { return _addDeviceCommand ?? (_addDeviceCommand = new DelegateCommand<string>(ExecuteAddDeviceCommand)); }
        }

        public DelegateCommand<string> SeeProtectionPlansCommand
        {
            get { return _seeProtectionPlansCommand ?? (_seeProtectionPlansCommand = new DelegateCommand<string>(ExecuteSeeProtectionPlans)); }
        }

        /// <summary>
        /// The property does not notify by itself; UpdateOtherDevices raises the change after
        /// assigning it.
        /// </summary>
        public ObservableCollection<SecurityAdvisorDevice> OtherDevices { get; set; }

        public string DevicesInformation
        {
            get
            {
                // The checks run in order. For example, a premium license with 0 purchased gives
                // the no-devices text, 5 purchased with 0 available gives the no-seats text, and 5
                // purchased with 2 available formats the description with 2 and 5.
                if (!_licenseService.HasPremiumFeatures ||
                    _totalVolumePurchased==0) // this will be hit if the page is loaded when license from free to premium state
                {
                    return TranslationService.GetValue("NoOtherDevicesInYourSubscription");
                }

                if (_totalVolumeAvailable == 0)
                {
                    return TranslationService.GetValue("YouDontHaveSeatsAvailableOnSubscription");
                }
                // When the translation is missing, the format string is empty and the result is an
                // empty string.
                return string.Format(TranslationService.GetValue("DevicesLeftDescription") ?? "", _totalVolumeAvailable, _totalVolumePurchased);
            }
        }

        public bool ShowProtectionPlans
        {
            get
            {
                // Valid, expired-within-15-days and expired premium states show the plans; every
                // other state hides them.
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

        public IPoliciesService PoliciesService => _policiesService;
        #endregion

        #region Commands

        /// <summary>
        /// Get Holocron Data asynchronously and populates the page accordingly
        /// </summary>
        private async Task InitAsync()
        {
            // Any cached devices are used without a network request; an empty cache triggers a
            // fresh request.
            if (_securityAdvisorService.LastDevices.Count > 0)
            {
                // populates from last known data
                UpdateOtherDevices(_securityAdvisorService.LastDevices);
            }
            else
            {
                var allDevices = await _securityAdvisorService.RequestSecurityAdvisorMyDevicesFromHolocron();
                UpdateOtherDevices(allDevices);
            }
        }

        private void UpdateOtherDevices(List<SecurityAdvisorDevice> devices)
        {
            // A null list, which means the request failed, falls back to the cached LastDevices
            // instead of an empty page.
            OtherDevices = devices == null ?
                new ObservableCollection<SecurityAdvisorDevice>(_securityAdvisorService.LastDevices): 
                new ObservableCollection<SecurityAdvisorDevice>(devices);

            if (_securityAdvisorService.LastDevicesVolumeInfo?.Total != null)
            {
                _totalVolumeAvailable = _securityAdvisorService.LastDevicesVolumeInfo.Total.Available;
                _totalVolumePurchased = _securityAdvisorService.LastDevicesVolumeInfo.Total.Purchased;
            }
            RaisePropertyChanged(nameof(OtherDevices));
            // DevicesInformation is computed from the seat counts updated above, so it is
            // re-notified together with the list.
            RaisePropertyChanged(nameof(DevicesInformation));
        }
        /// <summary>
        /// When you click on the add other devices button
        /// </summary>
        private void ExecuteAddDeviceCommand(string automationId)
        {
            // For example, 0 available with 4 purchased opens AddSeat, and 1 available opens
            // SelectOS. When both are 0 nothing opens.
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

        private void ExecuteSeeProtectionPlans(string automationId)
        {
            // The telemetry source joins the page's root name and the automation id with a dot.
            var url = _cartUrlService.BuildBuyAppUrl("mb5-otherdevices-page-seeprotectionplans");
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
