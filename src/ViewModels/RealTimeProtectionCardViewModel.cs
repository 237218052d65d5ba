/*
 * Backs a dashboard card for a combined protection status, its badges and three actions. Status is
 * not stored: each read recomputes it through UiUtils.GetRtpUiStatus from the license service and
 * the four protection services. The constructor wires every state, status, language and license
 * event to PropertyChanged, so bindings re-read the computed values. The commands publish a
 * modal-open event, request navigation to the settings page, or open a purchase URL in the
 * browser.
 */
using Draberia.Protection.Interop;
using PelvaZo.Core.Interfaces;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Interfaces;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using PelvaZo.UICommon;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System.Linq;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels
{
    public class RealTimeProtectionCardViewModel : BindableBase
    {
        private readonly IRTPService _rtpService;
        private readonly IAEService _aeService;
        private readonly IARWService _arwService;
        private readonly IMWACService _mwacService;
        private readonly ILicenseService _licenseService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IPoliciesService _policiesService;
        private readonly IDialogService _dialogService;
        private readonly IOSFacilities _osFacilities;
        private readonly ICartUrlService _cartUrlService;
        private readonly ICustomizationService _customizationService;

        private DelegateCommand<string> _clickCardCommand;
        private DelegateCommand<string> _showProtectionSettingsCommand;
        private DelegateCommand<string> _buyNowCommand;

        private readonly bool _isTeams;

        public RealTimeProtectionCardViewModel(
                                IRTPService rtpService,
                                IAEService aeService,
                                IARWService arwService,
                                IMWACService mwacService,
                                ILicenseService licenseService,
                                IEventAggregator eventAggregator,
                                IPoliciesService policiesService,
                                IDialogService dialogService,
                                IOSFacilities osFacilities,
                                ICartUrlService cartUrlService,
                                ICustomizationService customizationService
            )
        {
            _rtpService = rtpService;
            _aeService = aeService;
            _arwService = arwService;
            _mwacService = mwacService;
            _licenseService = licenseService;
            _eventAggregator = eventAggregator;
            _policiesService = policiesService;
            _dialogService = dialogService;
            _osFacilities = osFacilities;
            _cartUrlService = cartUrlService;
            _customizationService = customizationService;

            // The event argument is ignored, because Status reads all four services at once. A
            // change in any one of them can move the combined value, so each handler only
            // re-raises Status.
            _mwacService.ProtectionStateChanged += status => RaisePropertyChanged(nameof(Status));
            _mwacService.ProtectionStatusChanged += status => RaisePropertyChanged(nameof(Status));
            _rtpService.ProtectionStateChanged += status => RaisePropertyChanged(nameof(Status));
            _rtpService.ProtectionStatusChanged += status => RaisePropertyChanged(nameof(Status));
            _arwService.ProtectionStateChanged += status => RaisePropertyChanged(nameof(Status));
            _arwService.ProtectionStatusChanged += status => RaisePropertyChanged(nameof(Status));
            _aeService.ProtectionStateChanged += status => RaisePropertyChanged(nameof(Status));
            _aeService.ProtectionStatusChanged += status => RaisePropertyChanged(nameof(Status));
 
            // The language code is not used; re-raising Status makes bindings read it again after
            // a language switch.
            _policiesService.DisplayLanguageChanged += OnLanguageChanged;
            // Both license events go to one method because the badge flags read both
            // HasPremiumFeatures and HasVPNFeatures, and Status also takes the license service.
            _licenseService.LicenseStatePremiumChanged += _ => RaiseLicensePropertiesChanged();
            _licenseService.HasVPNFeaturesChanged += _ => RaiseLicensePropertiesChanged();

            // Computed once here and never refreshed, so the badge flags follow a customization
            // only as it stood when this card was built.
            _isTeams = _customizationService.GetCustomizations(CustomizableModule.Landing).Contains(CustomizationType.BusinessView);

        }

        public RtpStatus Status => UiUtils.GetRtpUiStatus(_licenseService, _rtpService, _arwService, _mwacService, _aeService);

        public bool IsLicensed =>  _licenseService.HasPremiumFeatures;

        /// <summary>
        /// At most one badge flag is true. When IsLicensed is true all three are false. Otherwise
        /// _isTeams set gives only the lock badge, and without it HasVPNFeatures picks premium plus
        /// (true) or premium (false).
        /// </summary>
        public bool ShowPremiumBadge => !IsLicensed && !_licenseService.HasVPNFeatures && !_isTeams;

        public bool ShowPremiumPlusBadge => !IsLicensed && _licenseService.HasVPNFeatures && !_isTeams;

        public bool ShowLockBadge => !IsLicensed && _isTeams;

        /// <summary>
        /// Each command is built on first read and then cached, so the view always binds to the
        /// same instance. The string argument is ignored by every handler in this class.
        /// </summary>
        public DelegateCommand<string> ClickCardCommand => _clickCardCommand ??
                    (_clickCardCommand = new DelegateCommand<string>(CardClick));

        public DelegateCommand<string> ShowProtectionSettingsCommand => _showProtectionSettingsCommand ??
                      (_showProtectionSettingsCommand = new DelegateCommand<string>(ShowProtectionSettings));

        public DelegateCommand<string> BuyNowCommand => _buyNowCommand ??
                    (_buyNowCommand = new DelegateCommand<string>(OnBuyNowCommand));

        private void CardClick(string automationID)
        { 
            // Opening the detail view goes through the event aggregator, so this card needs no
            // reference to whatever hosts the modal.
            _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.RealTimeProtection);
        }

        private void OnLanguageChanged(string languageCode)
        {
            RaisePropertyChanged(nameof(Status));
        }

        private void ShowProtectionSettings(string automationID)
        {
            // Navigation to the real-time protection settings page happens only when
            // TamperProtectionLock returns false; the helper also receives the dialog service.
            if (!TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, _TamperProtectionFeature.SelfProtRealTimeProt))
            {
                _eventAggregator.GetEvent<Core.Events.MainContentRegionNavigationRequested>()
                    .Publish(Core.Events.IMainContentRegionNavigationParams.Settings(Core.Enums.SettingsPage.RealTimeProtection));
            }
        }

        private void OnBuyNowCommand(string automationId)
        {
            var url = _cartUrlService.BuildBuyAppUrl("mb5-rtp", null);
            // The Uri constructor throws UriFormatException if the string from BuildBuyAppUrl is
            // not a valid absolute URI, and then no browser is opened.
            _osFacilities.OpenUrl(new System.Uri(url));
        }

        /// <summary>
        /// Status is included because GetRtpUiStatus receives the license service, so a license
        /// change can alter it as well as the badges.
        /// </summary>
        private void RaiseLicensePropertiesChanged()
        {
            RaisePropertyChanged(nameof(IsLicensed));
            RaisePropertyChanged(nameof(Status));
            RaisePropertyChanged(nameof(ShowPremiumBadge));
            RaisePropertyChanged(nameof(ShowPremiumPlusBadge));
            RaisePropertyChanged(nameof(ShowLockBadge));
        }
    }
}
