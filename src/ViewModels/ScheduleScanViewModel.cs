/*
 * Handles the first step of scheduling a scan, where the user picks threat, quick or custom. Each
 * pick asks IScannerController for fresh parameters of that type. It then publishes a display
 * event carrying the type and the parameters under the keys the next view reads. Threat and quick
 * scans go straight to the date and time modal, while custom scans go to the configure modal
 * first. Nothing is read on navigation and KeepAlive is false, so every visit starts without
 * earlier choices.
 */
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using Draberia.Protection.Interop;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace PelvaZo.ViewModels
{
    public class ScheduleScanViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly Services.IScannerController _scannerController;

        private DelegateCommand _threatScanCommand;
        public DelegateCommand ThreatScanCommand => 
            _threatScanCommand ?? (_threatScanCommand = new DelegateCommand(OnThreatScanCommand));

        private DelegateCommand _quickScanCommand;
        public DelegateCommand QuickScanCommand =>
            _quickScanCommand ?? (_quickScanCommand = new DelegateCommand(OnQuickScanCommand));

        private DelegateCommand _customScanCommand;
        public DelegateCommand CustomScanCommand =>
            _customScanCommand ?? (_customScanCommand = new DelegateCommand(OnCustomScanCommand));

        private DelegateCommand<string> _closeCommand;
        public DelegateCommand<string> CloseCommand => 
            _closeCommand ?? (_closeCommand = new DelegateCommand<string>(OnCloseCommand));

        public ScheduleScanViewModel(IEventAggregator eventAggregator, Services.IScannerController scannerController)
        {
            _eventAggregator = eventAggregator;
            _scannerController = scannerController;
        }
        
        public bool KeepAlive => false;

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
        
        /// <summary>
        /// The key names scanType and scanParameters must match what ScheduleScanTimeDateViewModel
        /// reads in InitializeValues; a missing key there falls back to a threat scan and to newly
        /// created parameters.
        /// </summary>
        private void OnThreatScanCommand()
        {
            var newScanParameters = _scannerController.CreateScanParameters(_ScanType.SCAN_TYPE_THREAT);

            var parameters = new NavigationParameters()
            {
                { "scanType", _ScanType.SCAN_TYPE_THREAT },
                { "scanParameters", newScanParameters }
            };

            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(Enums.Enums.SecondaryModalType.ScheduleScanTimeDate, parameters);
        }
        
        private void OnQuickScanCommand()
        {
            var newScanParameters = _scannerController.CreateScanParameters(_ScanType.SCAN_TYPE_QUICK);

            var parameters = new NavigationParameters()
            {
                { "scanType", _ScanType.SCAN_TYPE_QUICK },
                { "scanParameters", newScanParameters }
            };

            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(Enums.Enums.SecondaryModalType.ScheduleScanTimeDate, parameters);
        }
        
        /// <summary>
        /// Custom scans go to the configure modal instead of the date and time modal, with the same
        /// two parameters.
        /// </summary>
        private void OnCustomScanCommand()
        {
            var newScanParameters = _scannerController.CreateScanParameters(_ScanType.SCAN_TYPE_CUSTOM);

            var parameters = new NavigationParameters()
            {
                { "scanType", _ScanType.SCAN_TYPE_CUSTOM },
                { "scanParameters", newScanParameters }
            };

            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(Enums.Enums.SecondaryModalType.ScheduleScanConfigure, parameters);
        }

        /// <summary>
        /// The automation id is not used; closing only publishes the event that dismisses the
        /// secondary modal.
        /// </summary>
        private void OnCloseCommand(string automationId)
        {
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }
    }
}
