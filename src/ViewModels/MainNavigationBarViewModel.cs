/*
 * Runs the main navigation bar. It tracks which page is selected, turns dashboard and settings
 * clicks into content-region navigation requests sent through the event aggregator, and decides
 * whether a claim-trial button is shown. License events are subscribed in OnNavigatedTo and
 * unsubscribed in OnNavigatedFrom. Each of those handlers only re-raises change notification for
 * ShowClaimTrialButton, so bindings re-read it from the license and customization services. The
 * claim-trial command opens a secondary modal tagged with the clicked control's automation id.
 */
using PelvaZo.Core.Enums;
using PelvaZo.Extensions;
using PelvaZo.Events;
using PelvaZo.Services;
using Prism.Events;
using Prism.Regions;
using System;
using Draberia.Protection.Interop;
using Prism.Commands;
using PelvaZo.Core.Events;
using Prism.Mvvm;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;

namespace PelvaZo.ViewModels
{
    public class MainNavigationBarViewModel : BindableBase, INavigationAware
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILicenseService _licenseService;
        private readonly ICustomizationService _customizationService;
        /// <summary>
        /// Selected page. It is set from the "page" navigation parameter or by the show commands,
        /// and it notifies only when the value actually changes.
        /// </summary>
        private MainNavigationPage _mainNavigationPage;
        private DelegateCommand<string> _showDashboardCommand;
        private DelegateCommand<string> _showSettingsCommand;
        private DelegateCommand<string> _claimTrialCommand;

        public MainNavigationBarViewModel(IEventAggregator eventAggregator, ILicenseService licenseService, ICustomizationService customizationService)
        {
            _eventAggregator = eventAggregator;
            _licenseService = licenseService;
            _customizationService = customizationService;
        }
        
        public MainNavigationPage MainNavigationPage
        {
            get => _mainNavigationPage;
            set => SetProperty(ref _mainNavigationPage, value);
        }

        /// <summary>
        /// Gets the ShowDashboardCommand.
        /// </summary>
        public DelegateCommand<string> ShowDashboardCommand
        {
            // Each command is created on first read and the same instance is returned afterwards.
            get { return _showDashboardCommand ?? (_showDashboardCommand = new DelegateCommand<string>(ExecuteShowDashboardCommand)); }
        }

        /// <summary>
        /// Gets the ShowSettingsCommand.
        /// </summary>
        public DelegateCommand<string> ShowSettingsCommand
        {
            get { return _showSettingsCommand ?? (_showSettingsCommand = new DelegateCommand<string>(ExecuteShowSettingsCommand)); }
        }

        /// <summary>
        /// Gets the command used to claim the Trial license
        /// </summary>
        public DelegateCommand<string> ClaimTrialCommand
        {
            get { return _claimTrialCommand ?? (_claimTrialCommand = new DelegateCommand<string>(ExecuteClaimTrialCommand)); }
        }

        /// <summary>
        /// Gets a value indicating whether the claim trial button is shown.
        /// Shown if first-run trial is available, license state is NotLicensed and the trial promo is not customized
        /// </summary>
        public bool ShowClaimTrialButton => _licenseService.PremiumTrialAvailable && _licenseService.LicenseStatePremium == _LicenseStateEnum.NotLicensed && 
                                            !_customizationService.GetCustomizations(CustomizableModule.MainNavigationBar).Contains(CustomizationType.TrialPromo);

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // These subscriptions are paired with the removals in OnNavigatedFrom, so they stay
            // active only while this view is navigated to.
            _licenseService.PremiumTrialAvailableChanged += OnTrialAvailableChanged;
            _licenseService.LicenseStatePremiumChanged += OnLicenseStatePremiumChanged;
            // When no "page" parameter is passed, the previous selection is kept.
            if (navigationContext.Parameters.TryGetValue<MainNavigationPage>("page", out var mainNavigationPage))
            {
                MainNavigationPage = mainNavigationPage;
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this existing instance for every navigation to the
            // view instead of creating a new one.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _licenseService.PremiumTrialAvailableChanged -= OnTrialAvailableChanged;
            _licenseService.LicenseStatePremiumChanged -= OnLicenseStatePremiumChanged;
        }

        /// <summary>
        /// Called when the ShowDashboardCommand is executed.
        /// </summary>
        private void ExecuteShowDashboardCommand(string automationId)
        {
            // The selected page is updated here directly, then the content region is asked through
            // an event to show the dashboard.
            MainNavigationPage = MainNavigationPage.Dashboard;
            _eventAggregator.GetEvent<MainContentRegionNavigationRequested>().Publish(IMainContentRegionNavigationParams.Dashboard);
        }

        /// <summary>
        /// Called when the ShowSettingsCommand is executed.
        /// </summary>
        private void ExecuteShowSettingsCommand(string automationId)
        {
            MainNavigationPage = MainNavigationPage.Settings;
            // Settings always opens on its SettingsPage.Settings sub-page from this button.
            _eventAggregator.GetEvent<MainContentRegionNavigationRequested>().Publish(IMainContentRegionNavigationParams.Settings(SettingsPage.Settings));
        }

        /// <summary>
        /// Called when the ClaimTrial is executed i.e when user clicked on "Start trial" button.
        /// </summary>
        private void ExecuteClaimTrialCommand(string automationId)
        {
            // The navigation source is "NavBar." plus the caller's automation id. For example, an
            // id of "StartTrial" gives "NavBar.StartTrial".
            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(Enums.Enums.SecondaryModalType.FreeTrialV2, new NavigationParameters
            {
                { "navigationSource", "NavBar." + automationId }
            });
        }

        /// <summary>
        /// The new state argument is not needed, because the ShowClaimTrialButton getter reads the
        /// current license state itself.
        /// </summary>
        private void OnLicenseStatePremiumChanged(_LicenseStateEnum licenseState)
        {
            RaisePropertyChanged(nameof(ShowClaimTrialButton));
        }

        private void OnTrialAvailableChanged(bool trialAvailable)
        {
            // A change in trial availability can flip ShowClaimTrialButton, so only that property
            // is re-notified.
            RaisePropertyChanged(nameof(ShowClaimTrialButton));
        }
    }
}
