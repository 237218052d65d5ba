/*
 * Handles the Select page's actions: a threat scan, the advanced scanner modal and the scheduler
 * page. Starting a scan records a telemetry event and then asks the scan service to start a
 * malware scan with the parameters it holds. The advanced modal is opened through
 * DisplaySecondaryModalEvent, either by its command or straight after navigation when asked.
 */
using Draberia.Protection.Interop;
using PelvaZo.Events;
using PelvaZo.Navigation;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using static PelvaZo.Enums.Enums;
using static PelvaZo.Enums.ScannerEnums;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// The scanner panel's Select page: starts a threat scan as the dashboard card does (the scanner
    /// navigator then shows its progress), opens the advanced scanner modal, at once when the caller
    /// passes "showAdvancedScanSelect", and opens the scheduler page.
    /// </summary>
    public class ScanSelectViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IScanService _scanService;
        private readonly IScannerNavigator _scannerNavigator;
        private readonly IAmplitudeService _amplitudeService;
        /// <summary>
        /// Telemetry sources are this root plus the automation id of the pressed control.
        /// </summary>
        private readonly string _rootTelemetry = "scanner.scanSelect";

        private DelegateCommand<string> _scanCommand;
        private DelegateCommand<string> _advancedScanCommand;
        private DelegateCommand<string> _schedulerCommand;

        public ScanSelectViewModel(IEventAggregator eventAggregator, IScanService scanService,
            IScannerNavigator scannerNavigator, IAmplitudeService amplitudeService)
        {
            _eventAggregator = eventAggregator;
            _scanService = scanService;
            _scannerNavigator = scannerNavigator;
            _amplitudeService = amplitudeService;
        }

        /// <summary>
        /// Each command is created on first read and reused afterwards.
        /// </summary>
        public DelegateCommand<string> ScanCommand => _scanCommand ??= new DelegateCommand<string>(ExecuteScanCommand);

        public DelegateCommand<string> AdvancedScanCommand => _advancedScanCommand ??= new DelegateCommand<string>(_ => ShowAdvancedScanner());

        public DelegateCommand<string> SchedulerCommand => _schedulerCommand ??= new DelegateCommand<string>(_ => _scannerNavigator.NavigateScannerPage(ScannerPage.Scheduler));

        /// <summary>
        /// False lets the region drop this page when it is left.
        /// </summary>
        public bool KeepAlive => false;

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // An absent or false value leaves the page as it is; only an explicit true opens the
            // modal.
            if (navigationContext.Parameters.TryGetValue("showAdvancedScanSelect", out bool showAdvanced) && showAdvanced)
            {
                ShowAdvancedScanner();
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        private void ExecuteScanCommand(string automationId)
        {
            // Example: automationId "scanCard" gives Source "scanner.scanSelect.scanCard", and a
            // null id gives "scanner.scanSelect.".
            _amplitudeService.AddEvent("Start Scan", new AmplitudeEventProperties
            {
                Source = _rootTelemetry + "." + automationId,
                ScanTrigger = "manual",
                ScanType = "threat",
            });
            // Parameters are read from the service for ST_MALWARE and passed straight back to
            // StartScan, so whatever the service holds for that type applies.
            _scanService.StartScan(_scanService.GetScanParameters(_ScanType.ST_MALWARE));
        }

        private void ShowAdvancedScanner()
        {
            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(SecondaryModalType.AdvancedScanner);
        }
    }
}
