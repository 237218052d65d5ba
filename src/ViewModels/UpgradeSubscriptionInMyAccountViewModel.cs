/*
 * Runs a dialog that sends the user to the license service's upgrade link in the browser, then
 * lets them confirm the purchase or close. Opening the link records telemetry and sets
 * BrowserWasOpened for the view to bind to. Confirming calls the license service's Check before
 * closing. Both closing commands record the same close telemetry event and publish
 * CloseSecondaryModalEvent, and because KeepAlive is false the region drops the view afterwards.
 */
using System;
using PelvaZo.Core.Interfaces;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace PelvaZo.ViewModels
{
    public class UpgradeSubscriptionInMyAccountViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
    {
        #region Services

        private readonly IEventAggregator _eventAggregator;
        private readonly IAmplitudeService _amplitudeService;
        private readonly ILicenseService _licenseService;
        private readonly IOSFacilities _osFacilities;

        #endregion

        private DelegateCommand<string> _logInCommand;
        private DelegateCommand<string> _completedPurchaseCommand;
        private DelegateCommand<string> _closeCommand;

        private bool _browserWasOpened;
        /// <summary>
        /// Fixed telemetry name, used both as event content and as the prefix of
        /// "name.automationId" sources.
        /// </summary>
        private readonly string _rootTelemetry = "UpgradeSubscriptionInMyAccountDialog";

        public UpgradeSubscriptionInMyAccountViewModel(IEventAggregator eventAggregator, IOSFacilities osFacilities, IAmplitudeService amplitudeService, ILicenseService licenseService)
        {
            _eventAggregator = eventAggregator;
            _amplitudeService = amplitudeService;
            _osFacilities = osFacilities;
            _licenseService = licenseService;
        }

        #region Commands public implementation

        public DelegateCommand<string> LogInCommand => _logInCommand ??= new DelegateCommand<string>(OnLogInCommand);
        public DelegateCommand<string> CompletedPurchaseCommand => _completedPurchaseCommand ??= new DelegateCommand<string>(ExecuteCompletedPurchaseCommand);
        public DelegateCommand<string> CloseCommand => _closeCommand ??= new DelegateCommand<string>(ExecuteCloseCommand);

        #endregion

        #region Properties

        public bool BrowserWasOpened
        {
            get => _browserWasOpened;
            // SetProperty raises change notification only when the value actually changes, so
            // opening the link repeatedly notifies once.
            set => SetProperty(ref _browserWasOpened, value);
        }

        #endregion

        #region IRegionMemberLifetime implementation

        public bool KeepAlive => false;

        #endregion IRegionMemberLifetime implementation

        #region INavigationAware implementation

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Show is logged on navigation, but close telemetry comes only from the two commands;
            // OnNavigatedFrom records nothing.
            _amplitudeService.AddEvent("Show InAppDialog", new AmplitudeEventProperties {Content = _rootTelemetry});
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        #endregion INavigationAware implementation

        private void OnLogInCommand(string automationId)
        {
            var urlString = _licenseService.UpgradeLink;

            // A null or empty link does nothing: no browser, no telemetry, and BrowserWasOpened
            // keeps its value. A non-empty link must be an absolute URI, or the Uri constructor
            // throws before the flag is set.
            if (!string.IsNullOrEmpty(urlString))
            {
                _osFacilities.OpenUrl(new Uri(_licenseService.UpgradeLink));
                _amplitudeService.AddEvent("Launch MyAccount", new AmplitudeEventProperties {Source = $"{_rootTelemetry}.{automationId}", Url = urlString});
                BrowserWasOpened = true;
            }
        }

        private void ExecuteCloseCommand(string automationId)
        {
            _amplitudeService.AddEvent("Close InAppDialog", new AmplitudeEventProperties {Content = _rootTelemetry, Source = $"{_rootTelemetry}.{automationId}"});
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }

        private void ExecuteCompletedPurchaseCommand(string automationId)
        {
            // Check is called first; nothing here looks at its outcome, so the close is then
            // logged and published regardless.
            _licenseService.Check();

            _amplitudeService.AddEvent("Close InAppDialog", new AmplitudeEventProperties {Content = _rootTelemetry, Source = $"{_rootTelemetry}.{automationId}"});
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }
    }
}
