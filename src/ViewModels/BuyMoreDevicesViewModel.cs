/*
 * Backs the dialog offered when the user needs more device seats, with commands to buy seats, open
 * the account page, or close. On arrival it keeps the caller's navigationSource parameter. That
 * value is combined with this dialog's name and the clicked control's automation id to form the
 * telemetry source for each link opened. Opening and leaving the dialog are both recorded as
 * events. Leaving always publishes ShowRefreshSeatsEvent, whichever command closed the dialog.
 */
using System;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using PelvaZo.Core.Interfaces;
using PelvaZo.Events;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;

namespace PelvaZo.ViewModels
{
    public class BuyMoreDevicesViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
    {
        private DelegateCommand<string> _buyCommand;
        private DelegateCommand<string> _manageDevicesCommand;
        private DelegateCommand<string> _closeCommand;
        private string _navigationSource;

        private readonly IEventAggregator _eventAggregator;
        private readonly IOSFacilities _osFacilities;
        private readonly IEnvironmentService _environmentService;
        private readonly IAmplitudeService _amplitudeService;
        private readonly ILicenseService _licenseService;

        private readonly string _rootTelemetry = "dialogBuyMoreDevices";

        public BuyMoreDevicesViewModel(
            IEventAggregator eventAggregator, 
            IOSFacilities osFacilities, 
            IEnvironmentService environmentService,
            IAmplitudeService amplitudeService,
            ILicenseService licenseService)
        {
            _eventAggregator = eventAggregator;
            _osFacilities = osFacilities;
            _environmentService = environmentService;
            _amplitudeService = amplitudeService;
            _licenseService = licenseService;
        }

        public DelegateCommand<string> BuyCommand => _buyCommand ?? (_buyCommand = new DelegateCommand<string>(ExecuteBuyCommand));
        public DelegateCommand<string> ManageDevicesCommand => _manageDevicesCommand ?? (_manageDevicesCommand = new DelegateCommand<string>(ExecuteManageDevicesCommand));
        public DelegateCommand<string> CloseCommand => _closeCommand ?? (_closeCommand = new DelegateCommand<string>(ExecuteCloseCommand));

        public bool KeepAlive
        {
            get { return false; }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Kept for the telemetry source strings built by the buy and manage commands; it is
            // null when no parameters are passed.
            _navigationSource = navigationContext.Parameters?.GetValue<string>("navigationSource");

            _amplitudeService.AddEvent("Show InAppDialog", new AmplitudeEventProperties
            {
                Content = _rootTelemetry
            });
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _amplitudeService.AddEvent("Close InAppDialog", new AmplitudeEventProperties
            {
                Content = _rootTelemetry
            });

            // Published on every exit from this dialog, so ShowRefreshSeatsEvent goes out even
            // after a plain close without a purchase.
            _eventAggregator.GetEvent<ShowRefreshSeatsEvent>().Publish();
        }

        private void ExecuteBuyCommand(string automationId)
        {
            var buyURL = _licenseService.AdditionalSeatsLink;

            // With no purchase link available, nothing is opened or recorded, but the modal still
            // closes below.
            if (!string.IsNullOrEmpty(buyURL))
            {
                _osFacilities.OpenUrl(new System.Uri(buyURL));
                // The source joins three parts with dots. A navigationSource of "settings" and an
                // automation id of "buyButton" give "settings.dialogBuyMoreDevices.buyButton".
                _amplitudeService.AddEvent("Launch Oscer AdditionalSeats", new AmplitudeEventProperties
                {
                    Source = $"{_navigationSource}.{_rootTelemetry}.{automationId}",
                    Url = buyURL
                });
            }

            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }

        private void ExecuteManageDevicesCommand(string automationId)
        {
            var myAccountURL = _environmentService.MyAccountURL;
            _osFacilities.OpenUrl(new System.Uri(myAccountURL));
            _amplitudeService.AddEvent("Launch MyAccount", new AmplitudeEventProperties
            {
                Source = $"{_navigationSource}.{_rootTelemetry}.{automationId}",
                Url = myAccountURL
            });

            // Both link commands end by closing the modal, the same way CloseCommand does.
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }

        private void ExecuteCloseCommand(string	automationId)
        {
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }
    }
}
