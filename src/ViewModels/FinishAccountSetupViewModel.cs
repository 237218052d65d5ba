/*
 * Shows the masked e-mail of the account owner and tracks whether the set-up e-mail step has been
 * taken. SetUpAccountCommand only flips EmailSent, which the view can bind to. Done and Skip both
 * move the secondary modal region to ActivationResultView without parameters, so that view starts
 * in its verifying state and waits for a response event from the license service.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using PelvaZo.Core.Events;
using PelvaZo.Core.Interfaces;
using PelvaZo.Services.Interfaces;

namespace PelvaZo.ViewModels
{
    public class FinishAccountSetupViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;
        private readonly ILicenseService _licenseService;
        private readonly IOSFacilities _osFacilities;
        private DelegateCommand<string> _setUpAccountCommand;
        private DelegateCommand<string> _notReceivingEmailCommand;
        private DelegateCommand<string> _resendEmailCommand;
        private DelegateCommand<string> _doneCommand;
        private DelegateCommand<string> _skipCommand;

        private bool _emailSent;

        public FinishAccountSetupViewModel(IEventAggregator eventAggregator, IRegionManager regionManager, ILicenseService licenseService, IOSFacilities osFacilities)
        {
            _eventAggregator = eventAggregator;
            _licenseService = licenseService;
            _regionManager = regionManager;
            _osFacilities = osFacilities;
        }

        public DelegateCommand<string> SetUpAccountCommand => _setUpAccountCommand ??= new DelegateCommand<string>(OnSetUpAccountCommand);
        
        public DelegateCommand<string> NotReceivingEmailCommand => _notReceivingEmailCommand ??= new DelegateCommand<string>(OnNotReceivingEmailCommand);

        public DelegateCommand<string> ResendEmailCommand => _resendEmailCommand ??= new DelegateCommand<string>(OnResendEmailCommand);

        public DelegateCommand<string> DoneCommand => _doneCommand ??= new DelegateCommand<string>(OnDoneCommand);

        public DelegateCommand<string> SkipCommand => _skipCommand ??= new DelegateCommand<string>(OnSkipCommand);

        /// <summary>
        /// With KeepAlive false, Prism drops the view from the region when it is deactivated, so
        /// EmailSent starts as false on each visit.
        /// </summary>
        public bool KeepAlive => false;

        /// <summary>
        /// Read from the license service's account-owner data on every access. No change
        /// notification is raised for it.
        /// </summary>
        public string UserEmail => _licenseService.AccountOwnerData.MaskedEmail;

        public bool EmailSent
        {
            get => _emailSent;
            set => SetProperty(ref _emailSent, value);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
        
        private void OnSetUpAccountCommand(string automationId)
        {
            // Only the local flag changes. Nothing is sent to the license service here.
            EmailSent = true;
        }

        private void OnNotReceivingEmailCommand(string automationId)
        {
        }

        private void OnResendEmailCommand(string automationId)
        {
        }

        private void OnDoneCommand(string automationId)
        {
            // No navigation parameters are passed, so ActivationResultViewModel matches none of
            // its parameter branches and stays in the verifying state.
            _regionManager.RequestNavigate("MainWindowSecondaryModalRegion", "ActivationResultView");
        }

        private void OnSkipCommand(string automationId)
        {
            // Skipping leads to the same destination as Done, so both buttons end in the same
            // result view.
            _regionManager.RequestNavigate("MainWindowSecondaryModalRegion", "ActivationResultView");
        }
    }
}
