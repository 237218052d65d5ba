/*
 * Shows the progress and outcome of an activation or trial start inside the secondary modal, and
 * routes the user onward. OnNavigatedTo subscribes to the license service's activation and trial
 * responses, and OnNavigatedFrom unsubscribes. Navigation parameters choose one of four starts: an
 * auto-activation already done, a silent-activation failure, a forced key activation, or a new
 * trial request. With none of these, the view waits in its verifying state for a response. The
 * response handlers turn return codes into the IsActivating, IsSuccess and IsError flags and
 * localized error text, and send telemetry events. The commands publish modal and navigation
 * events chosen from these flags.
 */
using System.Linq;
using System;
using System.Windows.Threading;
using Draberia.Protection.Interop;
using PelvaZo.Core.Events;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels
{
    public class ActivationResultViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILicenseService _licenseService;
        private readonly IAmplitudeService _amplitudeService;
        private readonly IMBSettings _settings;
        private readonly ICustomizationService _customizationService;
        private DelegateCommand<string> _finishCommand;
        private DelegateCommand<string> _continueToDashboardCommand;
        private DelegateCommand<string> _continueToPremiumTrialCommand;
        private DelegateCommand<string> _backCommand;
        /// <summary>
        /// Selects the success text in the view and, in OnBackCommand, which modal Back returns to.
        /// </summary>
        private bool _activatingTrial;
        private bool _isForcedKeyActivation;
        private bool _isActivating;
        private bool _isSuccess;
        private bool _isError;
        private bool _silentActivationError;
        private string _errorTitle;
        private string _errorDescription;
        private string _errorCode;
        /// <summary>
        /// Assigned by the state setters to the prefix matching the current dialog state.
        /// </summary>
        private string _rootTelemetry;
        /// <summary>
        /// Only set on the trial path. It is reported as the source of the "Start Trial" event.
        /// </summary>
        private string _trialStartSource;

        public ActivationResultViewModel(IEventAggregator eventAggregator, ILicenseService licenseService, IMBSettings mbSettings, IAmplitudeService amplitudeService, ICustomizationService customizationService)
        {
            _eventAggregator = eventAggregator;
            _licenseService = licenseService;
            _amplitudeService = amplitudeService;
            _settings = mbSettings;
            _customizationService = customizationService;
        }

        public DelegateCommand<string> FinishCommand => _finishCommand ??= new DelegateCommand<string>(OnFinishCommand);

        public DelegateCommand<string> ContinueToDashboardCommand => _continueToDashboardCommand ??= new DelegateCommand<string>(OnContinueToDashboardCommand);

        public DelegateCommand<string> ContinueToPremiumTrialCommand => _continueToPremiumTrialCommand ??= new DelegateCommand<string>(OnContinueToPremiumTrialCommand);

        public DelegateCommand<string> BackCommand => _backCommand ??= new DelegateCommand<string>(OnBackCommand);

        /// <summary>
        /// With KeepAlive false, Prism discards the view when it is deactivated, so state flags do
        /// not carry over between visits.
        /// </summary>
        public bool KeepAlive => false;

        /// <summary>
        /// True on a first run, when the onboarding count is 0, or during a forced key activation.
        /// Continue then goes to the dashboard instead of only closing the modals. It is recomputed
        /// on each read and is not notified when the settings change.
        /// </summary>
        public bool WillNavigateDashboard => _settings.GetModel<ApplicationSettings>().CountOnboardingSeen == 0 || IsForcedKeyActivation;

        public bool IsTeams => _customizationService.GetCustomizations(CustomizableModule.Shared_Common).Contains(CustomizationType.IsTeams);

        /// <summary>
        /// Each state setter also records the telemetry prefix for its state. The prefix is only
        /// updated when a flag becomes true.
        /// </summary>
        public bool IsActivating
        {
            get => _isActivating;
            set
            {
                SetProperty(ref _isActivating, value);
                if (value)
                {
                    _rootTelemetry = "dialogVerifyingInformation.";
                }
            }
        }

        public bool IsError
        {
            get => _isError;
            set
            {
                SetProperty(ref _isError, value);
                if (value)
                {
                    _rootTelemetry = "dialogActivationError.";
                }
            }
        }

        public bool IsSuccess
        {
            get => _isSuccess;
            set
            {
                SetProperty(ref _isSuccess, value);
                if (value)
                {
                    // ActivatingTrial must already be set when success is set for the trial prefix
                    // to be chosen. In the auto-activation path ActivatingTrial is set afterwards,
                    // so the prefix there is the subscription one.
                    _rootTelemetry = ActivatingTrial ? "dialogTrialActivated." : "dialogSubscriptionActivated.";
                }
            }
        }

        public bool ActivatingTrial
        {
            get => _activatingTrial;
            set => SetProperty(ref _activatingTrial, value);
        }

        public bool SilentActivationError
        {
            get => _silentActivationError;
            set => SetProperty(ref _silentActivationError, value);
        }

        public bool IsForcedKeyActivation
        {
            get => _isForcedKeyActivation;
            set => SetProperty(ref _isForcedKeyActivation, value);
        }

        public string ErrorTitle
        {
            get => _errorTitle;
            set => SetProperty(ref _errorTitle, value);
        }

        public string ErrorDescription
        {
            get => _errorDescription;
            set => SetProperty(ref _errorDescription, value);
        }

        public string ErrorCode
        {
            get => _errorCode;
            set => SetProperty(ref _errorCode, value);
        }

        /// <summary>
        /// Read through from the license service on every access, with no change notification from
        /// this class.
        /// </summary>
        public bool PremiumTrialAvailable => _licenseService.PremiumTrialAvailable;

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Subscribing here and unsubscribing in OnNavigatedFrom ties the handlers to the
            // visible view. Because KeepAlive is false, this also keeps a discarded instance from
            // reacting to later responses.
            _licenseService.NewActivationResponse += OnNewActivationResponse;
            _licenseService.StartTrialResponse += OnStartTrialResponse;

            // Every visit first resets to the verifying state. The branches below may then change
            // it immediately.
            IsActivating = true;
            IsError = false;
            IsSuccess = false;

            // The parameter checks run in order and only the first match applies. The
            // auto-activation path is already finished, so it sets success directly instead of
            // waiting for an event.
            if (navigationContext.Parameters.TryGetValue("wasAutoActivated", out bool wasAutoActivated) && wasAutoActivated)
            {
                IsActivating = false;
                IsSuccess = true;

                if (_licenseService.IsPlusTrial)
                {
                    ActivatingTrial = true;
                }
                else
                {
                    // No response event runs through OnNewActivationResponse on this path, so the
                    // success telemetry for a non-trial activation is sent here.
                    _amplitudeService.AddEvent("Activate Product", new AmplitudeEventProperties() { Source = "silentActivation" });
                }
            }
            else if (navigationContext.Parameters.TryGetValue("silentActivationError", out _ReturnCode returnCode))
            {
                SilentActivationError = true;
                // Synthesizes a response with the auto-activate redeem method so the normal error
                // mapping runs and the telemetry source comes out as "silentActivation".
                OnNewActivationResponse(new ActivationResponseData
                {
                    ReturnCode = returnCode,
                    LicenseRedeemMethod = _LicenseRedeemMethod.LicenseRedeemMethod_AutoActivateEndpoint,
                });
            }
            else if (navigationContext.Parameters.TryGetValue<bool>("forcedKeyActivation", out var forcedKeyActivation))
            {
                IsForcedKeyActivation = forcedKeyActivation;
                // WillNavigateDashboard depends on IsForcedKeyActivation but is computed, so its
                // change has to be raised explicitly.
                RaisePropertyChanged(nameof(WillNavigateDashboard));
            }
            else if (navigationContext.Parameters.TryGetValue("activatingTrial", out bool activatingTrial) && activatingTrial)
            {
                ActivatingTrial = activatingTrial;
                // A missing source becomes an empty string, which is then sent with the "Start
                // Trial" event.
                _trialStartSource = navigationContext.Parameters.GetValue<string>("trialStartSource") ?? string.Empty;
                // The outcome comes back through StartTrialResponse, which was subscribed above.
                _licenseService.StartTrialV2(_LicenseModule.LicenseMonitor);
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _licenseService.NewActivationResponse -= OnNewActivationResponse;
            _licenseService.StartTrialResponse -= OnStartTrialResponse;
        }
    
        private void OnFinishCommand(string automationId)
        {
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }

        private void OnContinueToDashboardCommand(string automationId)
        {
            // When the dashboard is not the destination, both the primary and secondary modals are
            // closed and nothing is recorded.
            if (!WillNavigateDashboard)
            {
                _eventAggregator.GetEvent<ClosePrimaryModalEvent>().Publish();
                _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
                return;
            }

            // A forced key activation goes to the dashboard without marking onboarding as seen, so
            // the onboarding count stays unchanged.
            if (!IsForcedKeyActivation)
            {
                _amplitudeService.AddEvent("Close OnboardingFlow", null);

                _settings.AddOrUpdate<ApplicationSettings>(m =>
                {
                    // Setting the count to 1 makes WillNavigateDashboard, and FirstInstall in the
                    // sign-in view, false on later reads.
                    m.CountOnboardingSeen = 1;
                });
            }
            
            _eventAggregator.GetEvent<MainContentRegionNavigationRequested>().Publish(IMainContentRegionNavigationParams.Dashboard);
        }

        private void OnContinueToPremiumTrialCommand(string automationId)
        {
            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(Enums.Enums.SecondaryModalType.WelcomeToPremiumTrial);
        }

        private void OnBackCommand(string automationId)
        {
            // A forced key activation returns to the limited-mode modal with the affiliate flag.
            // Otherwise a trial returns to the subscription sign-in, and anything else returns to
            // the license-key or code entry.
            if (IsForcedKeyActivation)
            {
                _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(SecondaryModalType.IsLMLimited, new NavigationParameters { { "isAffiliate", true } });
            }
            else
            {
                var modalType = ActivatingTrial ? SecondaryModalType.ActivateSubscription : SecondaryModalType.ActivateLicenseKeyOrMBCode;
                _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(modalType);
            }
        }

        private void OnNewActivationResponse(ActivationResponseData responseData)
        {
            IsActivating = false;
            // Error is set first, so every code except success and step-up ends in the error
            // state. Those two cases clear it.
            IsError = true;

            switch (responseData.ReturnCode)
            {
                case _ReturnCode.RETCODE_SUCCESS:
                    IsSuccess = true;
                    IsError = false;
                    break;
                case _ReturnCode.RETCODE_AUTHORIZATION_STEP_UP_CODE_REQUIRED:
                    // A second factor is needed. The verification modal is shown and all three
                    // state flags end up false.
                    _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(SecondaryModalType.Verify2FA);
                    IsError = false;
                    break;
                case _ReturnCode.RETCODE_INVALID_LICENSE_KEY:
                case _ReturnCode.RETCODE_INVALID_TRIAL_LICENSE_KEY:
                    ErrorTitle = TranslationService.GetValue("Invalidlicensekey");
                    ErrorDescription = TranslationService.GetValue("InvalidlicensekeyDesc");
                    // Several different return codes share the same displayed error code.
                    ErrorCode = $"{TranslationService.GetValue("ErrorCode")}: MB404102";
                    break;
                case _ReturnCode.RETCODE_INVALID_MB_CODE:
                    ErrorTitle = TranslationService.GetValue("InvalidMBCode");
                    ErrorDescription = TranslationService.GetValue("InvalidMBCodeDesc");
                    ErrorCode = $"{TranslationService.GetValue("ErrorCode")}: MB404102";
                    break;
                case _ReturnCode.RETCODE_REGISTRATION_DEVICE_LIMIT:
                    ErrorTitle = TranslationService.GetValue("DeviceLimitExceeded");
                    ErrorDescription = TranslationService.GetValue("DeviceLimitExceededDesc");
                    ErrorCode = $"{TranslationService.GetValue("ErrorCode")}: MB403104";
                    break;
                case _ReturnCode.RETCODE_NETWORK_ERROR:
                case _ReturnCode.RETCODE_NETWORK_TIMEOUT:
                    ErrorTitle = TranslationService.GetValue("NetworkError");
                    ErrorDescription = TranslationService.GetValue("NetworkErrorDesc");
                    ErrorCode = $"{TranslationService.GetValue("ErrorCode")}: MB404104";
                    break;
                case _ReturnCode.RETCODE_ACCOUNT_LOGON_FAILED:
                    ErrorTitle = TranslationService.GetValue("SignInFailed");
                    ErrorDescription = TranslationService.GetValue("SignInFailedDesc");
                    ErrorCode = $"{TranslationService.GetValue("ErrorCode")}: MB405108";
                    break;
                case _ReturnCode.RETCODE_ACCOUNT_LOCKED:
                case _ReturnCode.RETCODE_ACCOUNT_LOCKED_INVALID_ATTEMPT_COUNT:
                    ErrorTitle = TranslationService.GetValue("AccountLocked");
                    ErrorDescription = TranslationService.GetValue("AccountLockedDesc");
                    ErrorCode = $"{TranslationService.GetValue("ErrorCode")}: MB405100";
                    break;
                case _ReturnCode.RETCODE_NO_SUBSCRIPTION_FOUND:
                    ErrorTitle = TranslationService.GetValue("NoSubscriptionFound");
                    ErrorDescription = TranslationService.GetValue("NoSubscriptionFoundDesc");
                    ErrorCode = $"{TranslationService.GetValue("ErrorCode")}: MB404102";
                    break;
                case _ReturnCode.RETCODE_INVALID_AUTHORIZATION_STEP_UP_CODE:
                    ErrorTitle = TranslationService.GetValue("InvalidVerificationCode");
                    ErrorDescription = TranslationService.GetValue("InvalidVerificationCodeDesc");
                    ErrorCode = $"{TranslationService.GetValue("ErrorCode")}: MB405108";
                    break;
                default:
                    ErrorTitle = TranslationService.GetValue("UnknownError");
                    ErrorDescription = TranslationService.GetValue("UnknownErrorDesc");
                    // Codes without a mapping show the enum's ToString result, which is its name,
                    // or its number when the value has no name.
                    ErrorCode = $"{TranslationService.GetValue("ErrorCode")}: {responseData.ReturnCode}";
                    break;
            }

            // Telemetry is sent for every return code. The helper decides what, if anything, to
            // record.
            SendAmplitudeTelemetryForActivationResponse(responseData);
        }

        private void SendAmplitudeTelemetryForActivationResponse(ActivationResponseData responseData)
        {
            // The redeem method selects the telemetry source. An unrecognized method means no
            // event is sent at all.
            string source;
            switch (responseData.LicenseRedeemMethod)
            {
                case _LicenseRedeemMethod.LRM_MBAMCODE:
                case _LicenseRedeemMethod.LRM_KEY:
                    source = "dialogActivateLicenseKeyOrMBCode";
                    break;
                case _LicenseRedeemMethod.LRM_SUBSCRIPTION:
                    source = "dialogActivateSubscription";
                    break;
                case _LicenseRedeemMethod.LicenseRedeemMethod_AutoActivateEndpoint:
                    source = "silentActivation";
                    break;
                default:
                    return;
            }

            switch (responseData.ReturnCode) 
            {
                case _ReturnCode.RETCODE_SUCCESS:
                    _amplitudeService.AddEvent("Activate Product", new AmplitudeEventProperties() { Source = source });
                    break;
                // The step-up request is an intermediate step, so it is recorded as neither
                // success nor failure.
                case _ReturnCode.RETCODE_AUTHORIZATION_STEP_UP_CODE_REQUIRED:
                    break;
                default:
                    // The failure reason is the return code's enum text, which is the same value
                    // shown to the user in the unmapped case.
                    _amplitudeService.AddEvent("Fail Activation", new AmplitudeEventProperties() { Source = source, Reason = responseData.ReturnCode.ToString() });
                    break;
            }
        }

        /// <summary>
        /// Follows the same pattern as OnNewActivationResponse. Every code other than success is
        /// shown as an unknown error with the raw return code.
        /// </summary>
        private void OnStartTrialResponse(_ReturnCode returnCode)
        {
            IsActivating = false;
            IsError = true;

            switch (returnCode)
            {
                case _ReturnCode.RETCODE_SUCCESS:
                    IsSuccess = true;
                    IsError = false;
                    // The trial type is read from the license service after success, so it is the
                    // type of the trial that has just started.
                    var trialType = _licenseService.PremiumModule.Properties.TrialType;
                    _amplitudeService.AddEvent("Start Trial", new AmplitudeEventProperties() { Source = _trialStartSource, Type = trialType });
                    break;
                default:
                    ErrorTitle = TranslationService.GetValue("UnknownError");
                    ErrorDescription = TranslationService.GetValue("UnknownErrorDesc");
                    ErrorCode = $"{TranslationService.GetValue("ErrorCode")}: {returnCode}";
                    break;
            }
        }
    }
}
