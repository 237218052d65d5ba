/*
 * Backs the VPN purchase page. Two read-only flags, derived from the license service's premium and
 * privacy states, drive what the view shows. Three string-parameter commands open a cart, upgrade,
 * trial or eligibility URL in the OS and record an analytics event whose Source joins the page
 * root with the automation id passed in. The flags are recomputed on every read, and the view
 * learns of changes through the license events subscribed in OnNavigatedTo and removed in
 * OnNavigatedFrom. The Buy Now path chooses between a cart URL, a secondary modal and an upgrade
 * link according to the premium state.
 */
using System;
using Draberia.Protection.Interop;
using PelvaZo.Core.Interfaces;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Services;
using PelvaZo.Services.Builders;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels
{
    public class BuyVPNViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
    {
        #region Properties

        /// <summary>
        /// Prefix of the Source property in each command's analytics event; with automationId
        /// "BuyButton" the Source becomes "BuyVpnPage.BuyButton".
        /// </summary>
        private readonly string _rootTelemetry = "BuyVpnPage";
        private readonly IEventAggregator _eventAggregator;
        private readonly ILicenseService _licenseService;
        private readonly ICartUrlService _cartUrlService;
        private readonly IOSFacilities _osFacilities;
        private readonly IAmplitudeService _amplitudeService;
        private readonly IMBAMService _solsalixService;
        private readonly IEncryptionService _encryptionService;
        private readonly IEnvironmentService _environmentService;
        private readonly IRegistryService _registryService;
        /// <summary>
        /// All dependencies come from the container and nothing is called here, so the instance
        /// does no work until Prism navigates to it.
        /// </summary>
        public BuyVPNViewModel(
            IEventAggregator eventAggregator,
            ILicenseService licenseService,
            ICartUrlService cartUrlService,
            IOSFacilities osFacilities,
            IAmplitudeService amplitudeService,
            IMBAMService solsalixService,
            IEncryptionService encryptionService,
            IEnvironmentService environmentService,
            IRegistryService registryService)
        {
            _eventAggregator = eventAggregator;
            _licenseService = licenseService;
            _osFacilities = osFacilities;
            _cartUrlService = cartUrlService;
            _amplitudeService = amplitudeService;
            _solsalixService = solsalixService;
            _encryptionService = encryptionService;
            _environmentService = environmentService;
            _registryService = registryService;
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Raised on arrival so the binding re-reads PremiumPlusIneligible against the license
            // state at that moment; ShowStartFreeTrial is refreshed only by the license events.
            RaisePropertyChanged(nameof(PremiumPlusIneligible));
            // since license can change while on this VM, subscribe to license update event
            _licenseService.LicenseStatePremiumChanged += OnLicenseStatesChanged;
            _licenseService.LicenseStatePrivacyChanged += OnLicenseStatesChanged;
            _amplitudeService.AddEvent("Show BuyVpn", null);
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Detaching mirrors the two subscriptions made in OnNavigatedTo; without it the
            // license service would keep this instance reachable and keep raising property changes
            // for a page that is gone.
            _licenseService.LicenseStatePremiumChanged -= OnLicenseStatesChanged;
            _licenseService.LicenseStatePrivacyChanged -= OnLicenseStatesChanged;
        }

        // KeepAlive determines whether this viewmodel is cached after navigation.
        // For ViewModels with large amount of data, where the data can be different 
        // each time the page is visited (like .Schedule or .Notifications), set KeepAlive
        // to false, so the page/viewmodel are re-constructed every visit.
        public bool KeepAlive { get; } = false;

        #endregion Navigation

        #region Commands

        private DelegateCommand<string> _startFreeTrialCommand;
        /// <summary>
        /// Created on first read and cached in the backing field, so the view always binds the same
        /// command instance; the string parameter is the automation id used in telemetry.
        /// </summary>
        public DelegateCommand<string> StartFreeTrialCommand
            => _startFreeTrialCommand ?? (_startFreeTrialCommand = new DelegateCommand<string>(ExecuteStartFreeTrialCommand));

        private DelegateCommand<string> _buyNowCommand;
        public DelegateCommand<string> BuyNowCommand
            => _buyNowCommand ?? (_buyNowCommand = new DelegateCommand<string>(ExecuteBuyNowCommand));
        private DelegateCommand<string> _learnMoreCommand;
        public DelegateCommand<string> LearnMoreCommand
            => _learnMoreCommand ?? (_learnMoreCommand = new DelegateCommand<string>(ExecuteLearnMoreCommand));

        /// <summary>
        /// True only when the privacy state is exactly value 1 and the premium state is 1, 2, 3 or
        /// 5; privacy 1 with premium 2 gives true, while privacy 1 with premium 4, or any other
        /// privacy state, gives false.
        /// </summary>
        public bool ShowStartFreeTrial
        {
            get
            {
                if (_licenseService.LicenseStatePrivacy != (_LicenseStateEnum)1)
                {
                    return false;
                }
                var premium = _licenseService.LicenseStatePremium;
                return (premium >= (_LicenseStateEnum)1 && premium <= (_LicenseStateEnum)3) || premium == (_LicenseStateEnum)5;
            }
        }
        /// <summary>
        /// True only for premium state 4 with a null or empty UpgradeLink; any other state, or
        /// state 4 with a link, gives false.
        /// </summary>
        public bool PremiumPlusIneligible => _licenseService.LicenseStatePremium == (_LicenseStateEnum)4 && string.IsNullOrEmpty(_licenseService.UpgradeLink);
        #endregion Properties

        #region private

        /// <summary>
        /// Premium states 1 to 3 go to the cart for the VPN product. Other states prefer the in-app
        /// modal when MyAccountUpgradeAvailable is true, and otherwise open UpgradeLink if it is
        /// non-empty; if neither holds, the click does nothing and logs nothing. new Uri throws on
        /// a malformed or relative string, and that exception leaves the command.
        /// </summary>
        private void ExecuteBuyNowCommand(string automationId)
        {
            var premium = _licenseService.LicenseStatePremium;
            if (premium >= (_LicenseStateEnum)1 && premium <= (_LicenseStateEnum)3)
            {
                var cartUrl = _cartUrlService.BuildBuyAppUrl("mb5-vpn");
                _osFacilities.OpenUrl(new Uri(cartUrl));
                _amplitudeService.AddEvent("Launch Cart", new AmplitudeEventProperties
                {
                    Source = $"{_rootTelemetry}.{automationId}",
                    Url = cartUrl,
                });
            }
            else
            {
                // Comparing with true means only an explicit true picks the modal path; this
                // branch publishes no analytics event.
                if (_licenseService.MyAccountUpgradeAvailable == true)
                {
                    _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(SecondaryModalType.UpgradeSubscriptionInMyAccount);
                }
                else if (!string.IsNullOrEmpty(_licenseService.UpgradeLink))
                {
                    _osFacilities.OpenUrl(new Uri(_licenseService.UpgradeLink));
                    _amplitudeService.AddEvent("Launch Oscer Upgrade", new AmplitudeEventProperties
                    {
                        Source = $"{_rootTelemetry}.{automationId}",
                        Url = _licenseService.UpgradeLink,
                    });
                }
            }
        }
        private void ExecuteLearnMoreCommand(string automationId)
        {
            // The builder collects the product code, affiliate id and encrypted installation token
            // from the services, then Build returns the string that is opened.
            var urlBuilder = new MbUrlBuilder("https://links.product.example/plus-eligibility");
            urlBuilder.AddProductCode(_solsalixService.ProductCode);
            urlBuilder.AddAffiliateID(_solsalixService.AffiliateId);
            urlBuilder.AddEncryptedInstallationToken(_encryptionService.GetEncryptedInstallationToken());
            var finalUrl = urlBuilder.Build();
            _osFacilities.OpenUrl(new Uri(finalUrl));
            _amplitudeService.AddEvent("Launch KBA", new AmplitudeEventProperties
            {
                Source = $"{_rootTelemetry}.{automationId}",
                Url = _licenseService.UpgradeLink,
            });

        }
        /// <summary>
        /// The trial URL starts from the environment's PlusTrialUrl with the cart service's query
        /// parameters added; its event differs from Buy Now's cart launch only by Type "trial".
        /// </summary>
        private void ExecuteStartFreeTrialCommand(string automationId)
        {
            var cartUrl = _cartUrlService.BuildUrlWithQueryParameters(_environmentService.PlusTrialUrl);
            _osFacilities.OpenUrl(new Uri(cartUrl));
            _amplitudeService.AddEvent("Launch Cart", new AmplitudeEventProperties
            {
                Source = $"{_rootTelemetry}.{automationId}",
                Url = cartUrl,
                Type = "trial"
            });
        }

        /// <summary>
        /// The state argument is ignored; whichever license state changed, both derived flags are
        /// re-announced because each depends on the premium state.
        /// </summary>
        private void OnLicenseStatesChanged(_LicenseStateEnum licenseState)
        {
            RaisePropertyChanged(nameof(PremiumPlusIneligible));
            RaisePropertyChanged(nameof(ShowStartFreeTrial));
        }

        #endregion private
    }
}
