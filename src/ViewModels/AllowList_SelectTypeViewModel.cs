/*
 * Backs the allow-list dialog in which the user picks what kind of entry to add. Each add command
 * navigates the secondary modal region to the matching entry form, replacing this view. Cancel
 * publishes the close-modal event. The premium command publishes a request to show the upsell
 * modal instead of navigating. Apart from its injected services and lazily built commands, the
 * view model keeps no state.
 */
using System;
using System.Linq;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using PelvaZo.Events;
using PelvaZo.Enums;
using PelvaZo.Services;
using PelvaZo.Extensions;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Enums;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels
{
    public class AllowList_SelectTypeViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;
        private readonly ILicenseService _licenseService;
        private readonly IDialogService _dialogService;
        private readonly ICustomizationService _customizationService;

        private DelegateCommand<string> _cancelCommand;
        private DelegateCommand<string> _addFileOrFolderCommand;
        private DelegateCommand<string> _addApplicationCommand;
        private DelegateCommand<string> _addWebsiteCommand;
        private DelegateCommand<string> _addPreviouslyDetectedExploitCommand;
        private DelegateCommand<string> _premiumUpsellCommand;

        /// <summary>
        /// Passed as the navigationSource parameter when the upsell modal is requested, naming this
        /// dialog as where it was opened.
        /// </summary>
        private readonly string _rootTelemetry = "dialogAllowListSelectType";

        public AllowList_SelectTypeViewModel(IEventAggregator eventAggregator, IRegionManager regionManager, ILicenseService licenseService, IDialogService dialogService, ICustomizationService customizationService)
        {
            _eventAggregator = eventAggregator;
            _regionManager = regionManager;
            _licenseService = licenseService;
            _dialogService = dialogService;
            _customizationService = customizationService;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // do nothing
        }

        /// <summary>
        /// Returning true lets Prism reuse an instance already in the region for a matching
        /// navigation request instead of building a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // do nothing
        }

        public DelegateCommand<string> CancelCommand
        {
            // Each command is created on first read and cached in its field, so every later read
            // of the property returns the same instance.
            get => _cancelCommand ?? (_cancelCommand = new DelegateCommand<string>(ExecuteCancelCommand));
        }

        public DelegateCommand<string> AddFileOrFolderCommand
        {
            get => _addFileOrFolderCommand ?? (_addFileOrFolderCommand = new DelegateCommand<string>(ExecuteAddFileOrFolderCommand));
        }

        public DelegateCommand<string> AddApplicationCommand
        {
            get => _addApplicationCommand ?? (_addApplicationCommand = new DelegateCommand<string>(ExecuteAddApplicationCommand));
        }

        public DelegateCommand<string> AddWebsiteCommand
        {
            get => _addWebsiteCommand ?? (_addWebsiteCommand = new DelegateCommand<string>(ExecuteAddWebsiteCommand));
        }

        public DelegateCommand<string> AddPreviouslyDetectedExploitCommand
        {
            get => _addPreviouslyDetectedExploitCommand ?? (_addPreviouslyDetectedExploitCommand = new DelegateCommand<string>(ExecuteAddPreviouslyDetectedExploitCommand));
        }
        public DelegateCommand<string> PremiumUpsellCommand
        {
            get => _premiumUpsellCommand ?? (_premiumUpsellCommand = new DelegateCommand<string>(ExecutePremiumUpsellCommand));
        }
        /// <summary>
        /// False makes Prism remove this view from the region once it is navigated away from, so
        /// each visit to the selection dialog starts with a fresh instance.
        /// </summary>
        public bool KeepAlive
        {
            get { return false; }
        }

        /// <summary>
        /// Recomputed from the premium license state on every read with no change notification, so
        /// a binding sees the value current when it last read.
        /// </summary>
        public bool IsUserLicensed
        {
            get { return UiUtils.IsLicensedUser(_licenseService.LicenseStatePremium); }
        }

        /// <summary>
        /// True when the customizations for the Ptm module include MTIntegration; it is also
        /// evaluated on every read.
        /// </summary>
        public bool IsTeams
        {
            get { return _customizationService.GetCustomizations(CustomizableModule.Ptm).Contains(CustomizationType.MTIntegration); }
        }

        private void ExecuteCancelCommand(string	automationId)
        {
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }

        private void ExecuteAddFileOrFolderCommand(string	automationId)
        {
            // Navigating the shared secondary modal region swaps this view out for the file or
            // folder form; the other add commands follow the same pattern with their own view
            // names.
            _regionManager.RequestNavigate("MainWindowSecondaryModalRegion", "AllowList_AddFileOrFolderView");
        }

        private void ExecuteAddApplicationCommand(string	automationId)
        {
            _regionManager.RequestNavigate("MainWindowSecondaryModalRegion", "AllowList_AddApplicationView");
        }

        private void ExecuteAddWebsiteCommand(string	automationId)
        {
            _regionManager.RequestNavigate("MainWindowSecondaryModalRegion", "AllowList_AddWebsiteView");
        }

        private void ExecuteAddPreviouslyDetectedExploitCommand(string	automationId)
        {
            _regionManager.RequestNavigate("MainWindowSecondaryModalRegion", "AllowList_AddPreviouslyDetectedExploitView");
        }

        /// <summary>
        /// Publishes an event for whatever shows secondary modals, with isPremiumFeature set to
        /// true and this dialog's telemetry name as the source.
        /// </summary>
        private void ExecutePremiumUpsellCommand(string	automationID)
        {
            var parameters = new NavigationParameters
            {
                { "isPremiumFeature", true },
                { "navigationSource", _rootTelemetry }
            };
            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>()
                .Publish(SecondaryModalType.PremiumUpsell, parameters);
        }
    }
}
