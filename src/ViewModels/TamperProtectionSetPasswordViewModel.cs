/*
 * Backs the dialog that sets the tamper protection password. The two password fields are held as
 * SecureString, and their plain-text forms are compared both to enable saving and to report a
 * mismatch through IDataErrorInfo on the confirm field. Saving stores the password with the
 * policies service and turns on access restriction, then closes the modal and announces the new
 * password. Leaving the view clears and disposes both strings, after which they cannot be used.
 */
using PelvaZo.Core.Extensions;
using PelvaZo.Events;
using PelvaZo.Services;
using PelvaZo.Services.Interfaces;
using PelvaZo.UICommon;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.ComponentModel;
using System.Security;

namespace PelvaZo.ViewModels
{
    public class TamperProtectionSetPasswordViewModel : BindableBase, INavigationAware, IRegionMemberLifetime, IDataErrorInfo
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IPoliciesService _policiesService;

        private DelegateCommand<string> _closeCommand;
        public DelegateCommand<string> CloseCommand => _closeCommand ?? (_closeCommand = new DelegateCommand<string>(OnCloseCommand));

        private DelegateCommand<string> _saveCommand;
        public DelegateCommand<string> SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand<string>(OnSaveCommand));

        private SecureString _password = new SecureString();
        public SecureString Password
        {
            get => _password;
            set
            {
                SetProperty(ref _password, value);
                // IsSaveEnabled is computed, so each setter raises it for the save button to
                // re-evaluate.
                RaisePropertyChanged(nameof(IsSaveEnabled));
            }
        }

        private SecureString _confirmPassword = new SecureString();
        public SecureString ConfirmPassword
        {
            get => _confirmPassword;
            set
            {
                SetProperty(ref _confirmPassword, value);
                RaisePropertyChanged(nameof(IsSaveEnabled));
            }
        }

        /// <summary>
        /// Determines whether both password fields have input, and if both fields have equal values
        /// </summary>
        public bool IsSaveEnabled =>
            Password.Length > 0 &&
            ConfirmPassword.Length > 0 &&
            Password.ToUnsecureString() == ConfirmPassword.ToUnsecureString();

        public TamperProtectionSetPasswordViewModel(IEventAggregator eventAggregator, IPoliciesService policiesService)
        {
            _eventAggregator = eventAggregator;
            _policiesService = policiesService;
        }

        /// <summary>
        /// Validation runs per bound property: only ConfirmPassword can show an error, and a query
        /// for Password raises a change on ConfirmPassword so the confirm field is validated again
        /// when the first field changes.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                if (propertyName == nameof(ConfirmPassword) && ShowError())
                {
                    return TranslationService.GetValue("PasswordsDoNotMatch");
                }
                else if (propertyName == nameof(Password))
                {
                    RaisePropertyChanged(nameof(ConfirmPassword));
                }

                return null;
            }
        }

        /// <summary>
        /// There is no object-level error; all messages are per property.
        /// </summary>
        public string Error => null;

        public bool KeepAlive => false;

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // No action necessary
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            RemovePWFromMemory();
        }
        /// <summary>
        /// Determines whether the UI should show the issue with the password and confirm password
        /// </summary>
        private bool ShowError()
        {
            // An empty confirm field shows no error, so the message appears only once the user
            // starts confirming: abc against ab shows it, while abc against an empty field does
            // not.
            return ConfirmPassword.Length > 0 &&
                    Password.ToUnsecureString() != ConfirmPassword.ToUnsecureString();
        }

        private void OnCloseCommand(string automationId)
        {
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }

        private void OnSaveCommand(string automationId)
        {
            // Checked again because the command has no can-execute check and can run whatever
            // IsSaveEnabled says; on a mismatch the confirm field is validated again to show the
            // error, and nothing is saved.
            if (Password.ToUnsecureString() != ConfirmPassword.ToUnsecureString())
            {
                RaisePropertyChanged(nameof(ConfirmPassword));
                return;
            }
            _policiesService.Password = Password.ToUnsecureString();
            _policiesService.RestrictAccess = true;
            // DateTime.MinValue is written as the activation time once a password is set.
            TamperProtectionUtils.ProtectionActivationDateTime = DateTime.MinValue;

            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
            // Needs to come after closing the modal to allow notification areas to update accordingly.
            _eventAggregator.GetEvent<TamperProtectionPasswordSetEvent>().Publish();
        }
        /// <summary>
        /// Ensures password values are removed when not needed.
        /// This becomes important when cancel or Save commands are chosen.
        /// </summary>
        private void RemovePWFromMemory()
        {
            // After Dispose, any further use of these SecureString instances throws
            // ObjectDisposedException.
            Password.Clear();
            Password.Dispose();
            ConfirmPassword.Clear();
            ConfirmPassword.Dispose();
        }
    }
}
