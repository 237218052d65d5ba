/*
 * Backs a dialog for entering an alternate IPv4 DNS server that overrides the one the VPN service
 * uses. The initial address arrives as the "Ip" navigation parameter. Validation runs in the
 * IDataErrorInfo indexer whenever the binding asks about Ip, and that indexer also refreshes
 * whether Save may run. Save normalises and stores the address, then closes the modal.
 */
using System;
using System.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using PelvaZo.Events;
using PelvaZo.Services.Interfaces;
using PelvaZo.Core.Extensions;
using System.ComponentModel;
using PelvaZo.Services;

namespace PelvaZo.ViewModels
{
    public class AlternateDNSViewModel : BindableBase, INavigationAware, IRegionMemberLifetime, IDataErrorInfo
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IVPNService _vpnService;

        private DelegateCommand _cancelCommand;
        private DelegateCommand _saveCommand;

        private string _ip;
        private bool _isValidIp;

        public AlternateDNSViewModel(IEventAggregator eventAggregator, IVPNService vpnService)
        {
            _eventAggregator = eventAggregator;
            _vpnService = vpnService;
        }

        public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(OnCancelCommand));
        public DelegateCommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(OnSaveCommand).ObservesCanExecute(() => IsValidIp));
        public string Ip
        {
            get => _ip;
            set => SetProperty(ref _ip, value);
        }
        public bool IsValidIp
        {
            get => _isValidIp;
            set => SetProperty(ref _isValidIp, value);
        }
        public string Error { get => null; }
        public string this[string propertyName]
        {
            get
            {
                if(propertyName == nameof(Ip))
                {
                    // The flag is written to its backing field, which raises no IsValidIp change
                    // notification. ObservesCanExecute would only react to that notification, so
                    // CanExecuteChanged is raised by hand here to re-enable or disable Save.
                    _isValidIp = Ip.IsValidIPv4(false);
                    _saveCommand?.RaiseCanExecuteChanged();

                    // An empty or null address yields no error message, so a blank box shows no
                    // error text even though Save still follows the validity flag.
                    return !_isValidIp && !string.IsNullOrEmpty(Ip) ? TranslationService.GetValue("InvalidIPv4") : null;
                }

                return null;
            }
        }
        public bool KeepAlive { get { return false; } }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            Ip = navigationContext?.Parameters?.GetValue<string>("Ip");
        }
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // do nothing
        }

        private void OnCancelCommand()
        {
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }

        private void OnSaveCommand()
        {
            if(!string.IsNullOrEmpty(Ip))
            {
                Ip = string.Join(".", Ip.Split('.').Select(x => int.Parse(x).ToString()));
                _vpnService.DNSServerOverride = Ip;
            }

            // The modal closes whether or not an address was stored, so saving an empty entry
            // leaves the existing override untouched.
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }
    }
}
