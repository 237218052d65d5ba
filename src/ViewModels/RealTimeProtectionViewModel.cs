/*
 * Drives the detail page for the same combined protection status the card shows; Status and IsFree
 * are computed on every read from the services. Between OnNavigatedTo and OnNavigatedFrom, one
 * generic handler re-raises Status for each state or status event, and a license handler re-raises
 * Status and IsFree. The commands close the primary modal, navigate to the real-time protection
 * settings page unless the tamper-protection check stops it, or open a purchase URL. Analytics
 * events are sent when the page is shown, when it is left, and when the cart is launched.
 */
using Draberia.Protection.Interop;
using PelvaZo.Core.Events;
using PelvaZo.Core.Interfaces;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;
using PelvaZo.UICommon;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// KeepAlive is false, so the region discards this page when it is left and a fresh instance is
    /// built on the next visit. It listens to the services from OnNavigatedTo to OnNavigatedFrom,
    /// so a discarded page is not held by them.
    /// </summary>
    public class RealTimeProtectionViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IAEService _aeService;
        private readonly IARWService _arwService;
        private readonly IMWACService _mwacService;
        private readonly ILicenseService _licenseService;
        private readonly IRTPService _rtpService;
        private readonly IPoliciesService _policiesService;
        private readonly IDialogService _dialogService;
        private readonly IOSFacilities _osFacilities;
        private readonly ICartUrlService _cartUrlService;
        private readonly IAmplitudeService _amplitudeService;

        private DelegateCommand<string> _closeCommand;
        private DelegateCommand<string> _settingsCommand;
        private DelegateCommand<string> _buyNowCommand;

        /// <summary>
        /// The prefix for the Source of the cart event: automationId "BuyButton" gives
        /// "RealTimeProtectionPage.BuyButton".
        /// </summary>
        private readonly string _rootTelemetry = "RealTimeProtectionPage";

        public RealTimeProtectionViewModel(
                                IEventAggregator eventAggregator,
                                IRTPService rtpService,
                                IAEService aeService,
                                IARWService arwService,
                                IMWACService mwacService,
                                ILicenseService licenseService,
                                IPoliciesService policiesService,
                                IDialogService dialogService,
                                IOSFacilities osFacilities,
                                ICartUrlService cartUrlService,
                                IAmplitudeService amplitudeService
            )
        {
            _eventAggregator = eventAggregator;
            _rtpService = rtpService;
            _aeService = aeService;
            _arwService = arwService;
            _mwacService = mwacService;
            _licenseService = licenseService;
            _policiesService = policiesService;
            _dialogService = dialogService;
            _osFacilities = osFacilities;
            _cartUrlService = cartUrlService;
            _amplitudeService = amplitudeService;
        }

        public RtpStatus Status => UiUtils.GetRtpUiStatus(_licenseService, _rtpService, _arwService, _mwacService, _aeService);

        /// <summary>
        /// Only LicenseStatePremiumChanged refreshes this here; unlike the card, this page does not
        /// listen to HasVPNFeaturesChanged.
        /// </summary>
        public bool IsFree => !_licenseService.HasPremiumFeatures;

        public DelegateCommand<string> CloseCommand => _closeCommand ??
            (_closeCommand = new DelegateCommand<string>(OnCloseClicked));

        public DelegateCommand<string> SettingsCommand => _settingsCommand ??
            (_settingsCommand = new DelegateCommand<string>(OnSettingsClicked));

        public DelegateCommand<string> BuyNowCommand => _buyNowCommand ??
            (_buyNowCommand = new DelegateCommand<string>(OnBuyNowClicked));

        public bool KeepAlive => false;

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _amplitudeService.AddEvent("Show RealTimeProtection");

            // Method groups are used instead of lambdas so that each -= in OnNavigatedFrom finds
            // an equal delegate and removes it. Every += here needs a matching -= there, or the
            // service keeps a reference to this instance.
            _mwacService.ProtectionStateChanged += OnProtectionChanged;
            _mwacService.ProtectionStatusChanged += OnProtectionChanged;
            _rtpService.ProtectionStateChanged += OnProtectionChanged;
            _rtpService.ProtectionStatusChanged += OnProtectionChanged;
            _arwService.ProtectionStateChanged += OnProtectionChanged;
            _arwService.ProtectionStatusChanged += OnProtectionChanged;
            _aeService.ProtectionStateChanged += OnProtectionChanged;
            _aeService.ProtectionStatusChanged += OnProtectionChanged;
            _licenseService.LicenseStatePremiumChanged += OnLicenseStatePremiumChanged;
        }

        /// <summary>
        /// Returning true lets Prism reuse this instance for a request to the same view while it is
        /// still in the region.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _amplitudeService.AddEvent("Close RealTimeProtection");

            _mwacService.ProtectionStateChanged -= OnProtectionChanged;
            _mwacService.ProtectionStatusChanged -= OnProtectionChanged;
            _rtpService.ProtectionStateChanged -= OnProtectionChanged;
            _rtpService.ProtectionStatusChanged -= OnProtectionChanged;
            _arwService.ProtectionStateChanged -= OnProtectionChanged;
            _arwService.ProtectionStatusChanged -= OnProtectionChanged;
            _aeService.ProtectionStateChanged -= OnProtectionChanged;
            _aeService.ProtectionStatusChanged -= OnProtectionChanged;
            _licenseService.LicenseStatePremiumChanged -= OnLicenseStatePremiumChanged;
        }

        /// <summary>
        /// Generic so that one method fits every event regardless of its argument type, with T
        /// inferred for each delegate; the argument itself is ignored.
        /// </summary>
        private void OnProtectionChanged<T>(T status) => RaisePropertyChanged(nameof(Status));

        /// <summary>
        /// The new license state is not read, because Status and IsFree both query the license
        /// service again.
        /// </summary>
        private void OnLicenseStatePremiumChanged(_LicenseStateEnum license)
        {
            RaisePropertyChanged(nameof(Status));
            RaisePropertyChanged(nameof(IsFree));
        }

        private void OnCloseClicked(string automationId)
        {
            // Publishes with no payload; the listener decides which modal to close.
            _eventAggregator.GetEvent<ClosePrimaryModalEvent>().Publish();
        }

        private void OnSettingsClicked(string automationId)
        {
            // Same gate as on the card: settings open only when TamperProtectionLock returns
            // false.
            if (!TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, _TamperProtectionFeature.SelfProtRealTimeProt))
            {
                _eventAggregator.GetEvent<MainContentRegionNavigationRequested>()
                    .Publish(IMainContentRegionNavigationParams.Settings(Core.Enums.SettingsPage.RealTimeProtection));
            }
        }

        private void OnBuyNowClicked(string automationId)
        {
            var url = _cartUrlService.BuildBuyAppUrl("mb5-rtp", null);
            // The URL is opened before the event is logged, so if the Uri constructor throws, the
            // cart launch is not recorded.
            _osFacilities.OpenUrl(new System.Uri(url));

            _amplitudeService.AddEvent("Launch Cart", new AmplitudeEventProperties
            {
                Source = _rootTelemetry + "." + automationId,
                Url = url,
            });
        }
    }
}
