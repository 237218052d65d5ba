/*
 * Collects the e-mail and password for signing in to an existing subscription and hands them to
 * the license service for authorization and activation. The Email and Password setters and the
 * IDataErrorInfo indexer together keep the sign-in command's enabled state in step with the input.
 * Sign-in first publishes an event asking for the activation-result modal and then starts
 * activation; the result arrives through the license service's events, which
 * ActivationResultViewModel handles. The remaining commands open account web pages in the system
 * browser, move the secondary modal region to other views, or close the modal.
 */
using System.ComponentModel;
using System.Security;
using System;
using Draberia.Protection.Interop;
using PelvaZo.Core.Extensions;
using PelvaZo.Core.Interfaces;
using PelvaZo.Enums;
using PelvaZo.Extensions;
using PelvaZo.Events;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace PelvaZo.ViewModels
{
    public class ActivateSubscriptionViewModel : BindableBase, IDataErrorInfo, INavigationAware, IRegionMemberLifetime
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;
        private readonly ILicenseService _licenseService;
        private readonly IOSFacilities _osFacilities;
        private readonly IMBSettings _settings;

        private DelegateCommand<string> _signInCommand;
        private DelegateCommand<string> _forgotPasswordCommand;
        private DelegateCommand<string> _signUpCommand;
        private DelegateCommand<string> _licenseKeyOrMBCodeCommand;
        private DelegateCommand<string> _backCommand;
        private DelegateCommand<string> _closeCommand;
        private string _email;
        /// <summary>
        /// Starts as an empty SecureString so that CanSignIn can read Length before the user has
        /// typed anything.
        /// </summary>
        private SecureString _password = new SecureString();

        public ActivateSubscriptionViewModel(IEventAggregator eventAggregator, IRegionManager regionManager, ILicenseService licenseService, IOSFacilities osFacilities, IMBSettings mbSettings)
        {
            _eventAggregator = eventAggregator;
            _licenseService = licenseService;
            _regionManager = regionManager;
            _osFacilities = osFacilities;
            _settings = mbSettings;
        }

        /// <summary>
        /// Prism re-evaluates CanSignIn when a PropertyChanged for that name is raised. CanSignIn
        /// is computed and nothing here raises a change for it, so the Password setter and the
        /// Email validation indexer call RaiseCanExecuteChanged themselves.
        /// </summary>
        public DelegateCommand<string> SignInCommand => _signInCommand ??= new DelegateCommand<string>(OnSignInCommand)
            .ObservesCanExecute(() => CanSignIn);

        public DelegateCommand<string> ForgotPasswordCommand => _forgotPasswordCommand ??= new DelegateCommand<string>(OnForgotPasswordCommand);

        public DelegateCommand<string> SignUpCommand => _signUpCommand ??= new DelegateCommand<string>(OnSignUpCommand);

        public DelegateCommand<string> LicenseKeyOrMBCodeCommand => _licenseKeyOrMBCodeCommand ??= new DelegateCommand<string>(OnLicenseKeyOrMBCodeCommand);

        public DelegateCommand<string> BackCommand => _backCommand ??= new DelegateCommand<string>(OnBackCommand);

        public DelegateCommand<string> CloseCommand => _closeCommand ??= new DelegateCommand<string>(OnCloseCommand);

        /// <summary>
        /// With KeepAlive false, Prism removes the view from its region once it is deactivated, so
        /// each visit creates a fresh view model.
        /// </summary>
        public bool KeepAlive => false;

        /// <summary>
        /// Read from settings on every access. OnNavigatedTo raises a change for it because the
        /// stored count can change while no view is showing.
        /// </summary>
        public bool FirstInstall => _settings.GetModel<ApplicationSettings>().CountOnboardingSeen == 0;

        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value.Trim());
        }

        public SecureString Password
        {
            get => _password;
            set
            {
                SetProperty(ref _password, value);
                // The `?.` skips the call when the command has not been created yet, for example
                // when OnNavigatedTo resets the password before the view has bound to
                // SignInCommand.
                _signInCommand?.RaiseCanExecuteChanged();
            }
        }

        public bool IsValidEmail => Email.IsValidEmail();

        /// <summary>
        /// Both conditions must hold: a well-formed e-mail and at least one password character.
        /// </summary>
        public bool CanSignIn => IsValidEmail && Password.Length > 0;

        /// <summary>
        /// Only the Email property is validated, so there is no object-level error.
        /// </summary>
        public string Error => null;

        public string this[string propertyName]
        {
            get
            {
                if (propertyName == nameof(Email))
                {
                    // WPF queries this indexer when a bound Email change is validated, so this is
                    // where the sign-in command learns that the e-mail changed.
                    _signInCommand?.RaiseCanExecuteChanged();

                    // An empty field gets no message, so the form does not show an error before
                    // the user has typed.
                    if (!IsValidEmail && !string.IsNullOrEmpty(Email))
                    {
                        return TranslationService.GetValue("InvalidEmail");
                    }
                }

                return null;
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Each visit starts with an empty password, which also disables sign-in until a new
            // one is entered.
            Password = new SecureString();
            RaisePropertyChanged(nameof(FirstInstall));
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        private void OnSignInCommand(string automationId)
        {
            // The result modal is requested before activation starts. ActivationResultViewModel
            // subscribes to the license service's response events in its OnNavigatedTo.
            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(Enums.Enums.SecondaryModalType.ActivationResult);
            _licenseService.AuthorizeAndActivate(Email, Password.ToUnsecureString());
            // The plain-text copy has already been passed on, so the secure buffer is wiped and
            // disposed. OnNavigatedTo replaces it on the next visit.
            Password.Clear();
            Password.Dispose();
        }

        private void OnForgotPasswordCommand(string automationId)
        {
            _osFacilities.OpenUrl(new Uri("https://account.vendor.example/forgot-password"));
        }

        private void OnSignUpCommand(string automationId)
        {
            _osFacilities.OpenUrl(new Uri("https://account.vendor.example/registration"));
        }

        private void OnLicenseKeyOrMBCodeCommand(string automationId)
        {
            // Swaps this view for the license-key or code entry view inside the same secondary
            // modal region.
            _regionManager.RequestNavigate("MainWindowSecondaryModalRegion", "ActivateLicenseKeyOrMBCodeView");
        }

        private void OnBackCommand(string automationId)
        {
            _regionManager.RequestNavigate("MainWindowSecondaryModalRegion", "DraberiaPremiumView");
        }

        private void OnCloseCommand(string automationId)
        {
            // Closing is left to whoever handles the event. This view model does not navigate the
            // region itself.
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }
    }
}
