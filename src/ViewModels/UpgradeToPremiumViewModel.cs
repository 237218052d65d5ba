/*
 * Shows the upgrade-to-premium dialog. Its texts depend on two inputs read on navigation: whether
 * a Teams customization is active, and whether the dialog was opened for a premium feature.
 * Navigation parameters also supply a source tag that prefixes the buy telemetry. The buy command
 * opens the cart, the try-premium command opens the free-trial mini wizard as another secondary
 * modal, and the remaining two commands just close. The license-state subscription exists only
 * between OnNavigatedTo and OnNavigatedFrom, which is also where close telemetry is recorded.
 */
using System;
using System.Linq;
using PelvaZo.Core.Interfaces;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace PelvaZo.ViewModels
{
    public class UpgradeToPremiumViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly ILicenseService _licenseService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IOSFacilities _osFacilities;
        private readonly ICartUrlService _cartUrlService;
        private readonly IAmplitudeService _amplitudeService;
        private readonly ICustomizationService _customizationService;

        #region Commands
        private DelegateCommand<string> _buyCommand;
        private DelegateCommand<string> _tryPremiumCommand;
        private DelegateCommand<string> _tryPremiumPlusCommand;
        private DelegateCommand<string> _closeCommand;
        #endregion

        private bool _isPremiumFeature;
        /// <summary>
        /// Set in OnNavigatedTo and raises no notification of its own; the Upsell properties depend
        /// on it, which is why OnNavigatedTo raises them explicitly.
        /// </summary>
        private bool _isTeams;
        private readonly string _rootTelemetry = "dialogUpgradeToPremium";
        /// <summary>
        /// Replaced in OnNavigatedTo by the navigation parameter, which is null when the context or
        /// its parameters are null; the buy telemetry source then begins with a dot.
        /// </summary>
        private string _navigationSource = string.Empty;

        #region Constructor
        public UpgradeToPremiumViewModel(
            ILicenseService licenseService,
            IEventAggregator eventAggregator,
            IOSFacilities osFacilities,
            ICartUrlService cartUrlService,
            IAmplitudeService amplitudeService,
            ICustomizationService customizationService)
        {
            _licenseService = licenseService;
            _eventAggregator = eventAggregator;
            _osFacilities = osFacilities;
            _cartUrlService = cartUrlService;
            _amplitudeService = amplitudeService;
            _customizationService = customizationService;
        }
        #endregion

        #region INavigationAware implementation
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The Teams variant is recognized here by this OnTheGoProtection flag.
            _isTeams = _customizationService.GetCustomizations(CustomizableModule.OnTheGoProtection).Contains(CustomizationType.DisableShowPremiumThreatsAvailable);
            // Comparing to true turns a null context or parameter set into false instead of
            // throwing.
            IsPremiumFeature = navigationContext?.Parameters?.GetValue<bool>("isPremiumFeature") == true;
            _navigationSource = navigationContext?.Parameters?.GetValue<string>("navigationSource");
            _licenseService.LicenseStatePremiumChanged += OnLicenseStatePremiumChanged;
            _amplitudeService.AddEvent("Show InAppDialog", new AmplitudeEventProperties {Content = _rootTelemetry});
            // IsPremiumFeature's setter notified only its own name, and _isTeams notifies nothing,
            // so the three texts derived from them are raised after both are set.
            RaisePropertyChanged(nameof(UpsellTitle));
            RaisePropertyChanged(nameof(UpsellBuyDescription));
            RaisePropertyChanged(nameof(UpsellPremiumDescription));
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _licenseService.LicenseStatePremiumChanged -= OnLicenseStatePremiumChanged;
            _amplitudeService.AddEvent("Close InAppDialog", new AmplitudeEventProperties {Content = _rootTelemetry});
        }
        #endregion

        #region IRegionMemberLifetime implementation
        public bool KeepAlive => false;
        #endregion

        #region Properties
        /// <summary>
        /// The inverse of PremiumTrialAvailable, read fresh each time and re-raised when the
        /// license state changes.
        /// </summary>
        public bool TrialExpired => !_licenseService.PremiumTrialAvailable;
        public bool IsPremiumFeature
        {
            get => _isPremiumFeature;
            set => SetProperty(ref _isPremiumFeature, value);
        }

        public string UpsellTitle
        {
            get
            {
                if (_isTeams)
                {
                    return TranslationService.GetValue("UpsellTeamsTitle");
                }
                else
                {
                    // With Teams the feature flag is ignored. Otherwise a premium feature gets the
                    // premium title and anything else gets the premium-plus title.
                    return TranslationService.GetValue(IsPremiumFeature ? "UpsellPremiumTitle" : "UpsellPremiumPlusTitle");
                }
            }
        }

        public string UpsellBuyDescription
        {
            get
            {
                if (_isTeams)
                {
                    return TranslationService.GetValue("UpsellBuyTeamsDescription");
                }
                else
                {
                    // The buy description ignores IsPremiumFeature; only Teams changes it.
                    return TranslationService.GetValue("UpsellBuyPremiumDescription");
                }
            }
        }

        public string UpsellPremiumDescription
        {
            get
            {
                if (_isTeams)
                {
                    return TranslationService.GetValue("UpsellTeamsTrialAvailableDescription");
                }
                else
                {
                    return TranslationService.GetValue(IsPremiumFeature ? "UpsellPremiumDescription" : "UpsellPremiumPlusDescription");
                }
            }
        }
        #endregion

        #region Commands public implementation
        public DelegateCommand<string> BuyCommand => _buyCommand ??= new DelegateCommand<string>(ExecuteBuyCommand);
        public DelegateCommand<string> TryPremiumCommand => _tryPremiumCommand ??= new DelegateCommand<string>(ExecuteTryPremiumCommand);
        public DelegateCommand<string> TryPremiumPlusCommand => _tryPremiumPlusCommand ??= new DelegateCommand<string>(ExecuteTryPremiumPlusCommand);
        public DelegateCommand<string> CloseCommand => _closeCommand ??= new DelegateCommand<string>(ExecuteCloseCommand);
        #endregion

        #region Private Implementation
        private void ExecuteBuyCommand(string automationId)
        {
            var url = _cartUrlService.BuildBuyAppUrl("mb5-buy-premium-dialog", null);
            _osFacilities.OpenUrl(new Uri(url));
            // The source joins three parts: navigation source "Scan" and automation id "BuyButton"
            // give "Scan.dialogUpgradeToPremium.BuyButton".
            _amplitudeService.AddEvent("Launch Cart", new AmplitudeEventProperties {Source = $"{_navigationSource}.{_rootTelemetry}.{automationId}", Url = url});
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }

        private void ExecuteTryPremiumCommand(string automationId)
        {
            // Passes this dialog's telemetry name as the wizard's navigationSource; this command
            // publishes no close event itself.
            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>()
                .Publish(PelvaZo.Enums.Enums.SecondaryModalType.FreeTrialMiniWizard, new NavigationParameters {{"navigationSource", _rootTelemetry}});
        }

        private void ExecuteTryPremiumPlusCommand(string automationId)
        {
            // Behaves the same as Close; neither records telemetry here, since the close event is
            // recorded in OnNavigatedFrom.
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }

        private void ExecuteCloseCommand(string automationId)
        {
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }

        /// <summary>
        /// Only TrialExpired depends on license state in this view model; the Upsell texts are not
        /// raised again.
        /// </summary>
        private void OnLicenseStatePremiumChanged(Draberia.Protection.Interop._LicenseStateEnum licenseState)
        {
            RaisePropertyChanged(nameof(TrialExpired));
        }
        #endregion
    }
}
