/*
 * Keeps a list of scheduled scans read from the scanner controller and publishes modal events to
 * add or edit one. The list is built on arrival and rebuilt after each CloseSecondaryModalEvent,
 * so changes made in the modals appear when they close; leaving stops listening. Edit hands the
 * scan and its parameters to the modal as navigation parameters.
 */
using System.Collections.ObjectModel;
using Draberia.Protection.Interop;
using PelvaZo.Events;
using PelvaZo.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// The scanner panel's Scheduler page: lists the engine's scheduled scans, again whenever the
    /// schedule modals close. Add opens the schedule-scan modal; Edit opens a scan in the step that
    /// its Back leads to (the configure step for a custom scan, else the time and date step), with
    /// the scan and its stored parameters.
    /// </summary>
    public class ScanSchedulerViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IScannerController _scannerController;

        private DelegateCommand _addCommand;
        private DelegateCommand<ScheduledScan> _editCommand;

        public ScanSchedulerViewModel(IEventAggregator eventAggregator, IScannerController scannerController)
        {
            _eventAggregator = eventAggregator;
            _scannerController = scannerController;
        }

        public ObservableCollection<ScheduledScan> ScheduledScans { get; } = new();

        /// <summary>
        /// Commands are created on first read and then reused, so bindings keep one instance.
        /// </summary>
        public DelegateCommand AddCommand => _addCommand ??= new DelegateCommand(
            () => _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(SecondaryModalType.ScheduleScan));

        public DelegateCommand<ScheduledScan> EditCommand => _editCommand ??= new DelegateCommand<ScheduledScan>(OnEditCommand);

        /// <summary>
        /// False lets the region drop this page when it is left; a new instance loads the list
        /// again.
        /// </summary>
        public bool KeepAlive => false;

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Subscribe(LoadScheduledScans);
            LoadScheduledScans();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Unsubscribe(LoadScheduledScans);
        }

        private void LoadScheduledScans()
        {
            // The list is cleared and filled anew each time, and a null list of IDs leaves it
            // empty.
            ScheduledScans.Clear();
            foreach (string id in _scannerController.GetScheduledScanIDs() ?? Array.Empty<string>())
            {
                // Each ID costs one controller call to fetch its scan.
                ScheduledScans.Add(_scannerController.GetScheduledScan(id));
            }
        }

        private void OnEditCommand(ScheduledScan scan)
        {
            // The stored parameters are read twice, in separate calls, under "scanParameters" and
            // "origScanParameters". The scan must not be null, since its fields are read here.
            var parameters = new NavigationParameters
            {
                { "scanType", scan.ScanType },
                { "scanToEdit", scan },
                { "scanParameters", _scannerController.GetScheduledScanParams(scan.Id) },
                { "origScanParameters", _scannerController.GetScheduledScanParams(scan.Id) }
            };
            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(
                scan.ScanType == _ScanType.SCAN_TYPE_CUSTOM ? SecondaryModalType.ScheduleScanConfigure : SecondaryModalType.ScheduleScanTimeDate,
                parameters);
        }
    }
}
