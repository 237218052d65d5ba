/*
 * Checks a typed tamper protection password against the one IPoliciesService holds. Each
 * assignment to Password clears the wrong-password flag, so the error goes away once a new value
 * arrives. OK compares the two and either closes the dialog or sets the flag, and closing clears
 * the typed characters.
 */
using System.Security;
using PelvaZo.Core.Extensions;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// Asks for the tamper protection password; closes with OK only when the typed password matches
    /// IPoliciesService.Password, otherwise stays open and shows the error.
    /// </summary>
    public class TamperProtectionPasswordDialogViewModel : DialogViewModelBase
    {
        private readonly IPoliciesService _policiesService;
        private SecureString _password = new SecureString();
        private bool _isPasswordWrong;
        private DelegateCommand _okCommand;
        private DelegateCommand _cancelCommand;

        public TamperProtectionPasswordDialogViewModel(IEventAggregator eventAggregator, IPoliciesService policiesService) : base(eventAggregator)
        {
            _policiesService = policiesService;
            Title = "Draberia";
        }

        public SecureString Password
        {
            get => _password;
            set
            {
                SetProperty(ref _password, value);
                IsPasswordWrong = false;
            }
        }

        public bool IsPasswordWrong
        {
            get => _isPasswordWrong;
            private set => SetProperty(ref _isPasswordWrong, value);
        }

        public DelegateCommand OkCommand => _okCommand ??= new DelegateCommand(OnOk);
        public DelegateCommand CancelCommand => _cancelCommand ??= new DelegateCommand(() => Close(ButtonResult.Cancel));

        public override void OnDialogClosed()
        {
            base.OnDialogClosed();
            // Wipes the characters of the stored SecureString once the dialog closes, whichever
            // button closed it.
            Password.Clear();
        }

        private void OnOk()
        {
            // The typed password is turned into a plain string for the compare. A null policy
            // password counts as empty, so in that case an empty entry passes.
            if (Password.ToUnsecureString() == (_policiesService.Password ?? string.Empty))
            {
                Close(ButtonResult.OK);
            }
            else
            {
                IsPasswordWrong = true;
            }
        }
    }
}
