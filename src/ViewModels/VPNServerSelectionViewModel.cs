using System.Collections.Generic;
using System.Linq;
using Draberia.Protection.Interop;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using PelvaZo.Events;
using PelvaZo.Services.Interfaces;
using PelvaZo.Core.Models.VPN;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// View model for choosing VPN servers. In manual multihop the first step selects the entry
    /// server and the second step (IsPhaseTwo) selects the exit server. Otherwise only the exit
    /// server is chosen.
    /// </summary>
    public class VPNServerSelectionViewModel : BindableBase, INavigationAware
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IVPNService _vpnService;
        private _VPNConnectionMode _connectionMode;
        private DelegateCommand _cancelCommand;
        private DelegateCommand _changeCommand;
        private DelegateCommand _backCommand;
        private DelegateCommand _nextCommand;
        private CityModel _entryServer = null;
        private CityModel _exitServer = null;
        private DataModel _newExitServer;
        private DataModel _newEntryServer;
        private bool _isPhaseTwo;

        public VPNServerSelectionViewModel(IEventAggregator eventAggregator, IVPNService vpnService)
        {
            _eventAggregator = eventAggregator;
            _vpnService = vpnService;
            _connectionMode = _vpnService.ConnectionMode;

            Locations = _vpnService.Locations;
            SetCurrentLocation();

            _vpnService.SelectedServerRegionChanged += OnSelectedServerRegionChanged;
            _vpnService.LocationsChanged += OnLocationsChanged;
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The selection shown depends on the mode, so a mode changed since the last visit sets it again.
            if (ConnectionMode != _vpnService.ConnectionMode)
            {
                ConnectionMode = _vpnService.ConnectionMode;
                ResetLocationsStates();
                SetCurrentLocation();
            }
        }

        public void OnNavigatedFrom(NavigationContext navigationContext) {}

        public List<CountryModel> Locations { get; set; }

        public DelegateCommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new DelegateCommand(ExecuteCancelCommand));

        public DelegateCommand ChangeCommand =>
            _changeCommand ?? (_changeCommand = new DelegateCommand(ExecuteChangeCommand, CanExecuteChangeCommand));

        public DelegateCommand BackCommand =>
            _backCommand ?? (_backCommand = new DelegateCommand(ExecuteBackCommand));

        public DelegateCommand NextCommand =>
            _nextCommand ?? (_nextCommand = new DelegateCommand(ExecuteNextCommand, CanExecuteNextCommand));

        public DataModel NewEntryServer
        {
            get => _newEntryServer;
            set
            {
                SetProperty(ref _newEntryServer, value);
                // Next depends only on the entry choice and Change only on the exit choice, so
                // each setter refreshes just its own command.
                _nextCommand?.RaiseCanExecuteChanged();
            }
        }

        public DataModel NewExitServer
        {
            get => _newExitServer;
            set
            {
                SetProperty(ref _newExitServer, value);
                _changeCommand?.RaiseCanExecuteChanged();
            }
        }

        public _VPNConnectionMode ConnectionMode
        {
            get => _connectionMode;
            set => SetProperty(ref _connectionMode, value);
        }


        public bool IsPhaseTwo
        {
            get => _isPhaseTwo;
            set => SetProperty(ref _isPhaseTwo, value);
        }

        public bool CanExecuteChangeCommand()
        {
            // Only a city can be applied; picking a country alone keeps Change disabled. It is
            // also disabled when both choices equal the current servers.
            if (NewExitServer != null && NewExitServer is CityModel && !SameServersSelections())
                return true;
            return false;
        }

        public bool CanExecuteNextCommand()
        {
            // Next is offered only once an entry city is picked.
            if (NewEntryServer != null && NewEntryServer is CityModel)
                return true;
            return false;
        }

        #region Event Handling

        private void OnSelectedServerRegionChanged(string exitServer, string entryServer)
        {
            // Resetting actives and enables for a new selection
            ResetLocationsStates();

            // Back to initial state if we are on a case where we have to fetch manually a new change.
            _exitServer = _vpnService.GetCityLocation(exitServer);
            _entryServer = _vpnService.GetCityLocation(entryServer);


            if (IsPhaseTwo)
            {
                // In case we are in the Phase Two of a manual multihop selection.
                IsPhaseTwo = false;
                // Returning to step one highlights the country of the entry city that was just
                // picked, then clears that pick.
                SetSelectionOnCountry((CityModel)NewEntryServer);
                NewEntryServer = null;
            }
            else
            {
                // This block is used when there is a change of selection (but while multihop is already enabled and we go back to the map)
                // Or if the multihop is disabled and we have to fetch a new location to set the state is automatic mode.
                SetSelectionOnCountry(_exitServer);
                // This assumes the exit region resolves to a city; a null result would throw here.
                _exitServer.IsEnabled = false;
                NewExitServer = null;
            }
    }

        private void OnLocationsChanged()
        {
            Locations = _vpnService.Locations;
            SetCurrentLocation();
        }

        private bool SameServersSelections()
        {
            // True only when both picks are set and match the current entry and exit ids. With a
            // single pick, the result is always false.
            return NewExitServer != null && NewEntryServer != null &&
                   NewEntryServer?.Id == _entryServer?.Id && NewExitServer?.Id == _exitServer?.Id;
        }

        private void ExecuteChangeCommand()
        {
            _eventAggregator.GetEvent<ClosePrimaryModalEvent>().Publish();
            // Ids may be null, for example when there is no entry pick outside manual multihop.
            _vpnService.SetSelectedRegion(NewExitServer?.Id, NewEntryServer?.Id);
        }

        private void ExecuteCancelCommand()
        {
            _eventAggregator.GetEvent<ClosePrimaryModalEvent>().Publish();
        }

        /// <summary>
        /// The picked entry city is disabled so it cannot also be chosen as the exit. Step two
        /// starts with the current exit country highlighted.
        /// </summary>
        private void ExecuteNextCommand()
        {
            ResetLocationsStates();
            // NewEntryServer is non-null here because Next can only execute with a city selected.
            NewEntryServer.IsEnabled = false;
            IsPhaseTwo = true;
            SetSelectionOnCountry(_exitServer);
        }

        private void ExecuteBackCommand()
        {
            if (IsPhaseTwo)
            {
                ResetLocationsStates();
                NewEntryServer.IsEnabled = true;
                IsPhaseTwo = false;
                SetSelectionOnCountry((CityModel)NewEntryServer);
                NewEntryServer = null;
            }
        }
        #endregion

        #region Utils
        private void SetCurrentLocation()
        {
            _vpnService.GetSelectedRegion(out var exitServerRegion, out var entryServerRegion);
            SetCurrentLocation(exitServerRegion, entryServerRegion);
        }

        private void SetCurrentLocation(string exitServer, string entryServer)
        {
            // The CityModels being passed represents the chosen server's country & city info.
            _exitServer = _vpnService.GetCityLocation(exitServer);
            _entryServer = _vpnService.GetCityLocation(entryServer);
            if (ConnectionMode == _VPNConnectionMode.VPNConnectionModeMultihopManual)
            {
                // In this case, we want to set the Entry Server as the current selected server.
                SetSelectionOnCountry(_entryServer);
            }
            else
            {
                // In this case, we want to set the Exit Server as the current selected server.
                // If manual multihop if disabled (auto), we deactivate the locaitons selections/hovering.
                SetSelectionOnCountry(_exitServer);
                _exitServer.IsEnabled = false;
            }
        }

        private void SetSelectionOnCountry(CityModel cityModel)
        {
            if (cityModel?.Id != null)
            {
                // The first two characters of a city id are taken as its country id; shorter ids
                // are used whole.
                var countryId = cityModel.Id.Length <= 2 ? cityModel.Id : cityModel.Id.Substring(0, 2);
                var country = Locations?.FirstOrDefault(country => country.Id == countryId);
                if (country != null) country.IsSelected = true;
            }
        }

        private void ResetLocationsStates()
        {
            // Every country is unselected and all cities are re-enabled, so any earlier disabling
            // must be reapplied after this call.
            Locations.OfType<CountryModel>().ToList().ForEach(country =>
            {
                country.IsSelected = false;
                country.Cities.ToList().ForEach(city => city.IsEnabled = true);
            });
        }
        #endregion
    }
}
