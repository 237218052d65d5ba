/*
 * Drives the last step of scheduling a scan, where the user picks the start date and time, the
 * repetition and the scan options, then saves. On navigation, InitializeValues reads the scan
 * type, the scan parameters and, when editing, the existing scheduled scan from the navigation
 * parameters into bindable properties. The schedule command writes those properties back into the
 * held ScanParameters, builds a ScanSchedule and hands both to IScannerController. It either adds
 * a new schedule or updates the one whose Id was saved at navigation. The back command reopens the
 * previous modal through the event aggregator and passes enough state to rebuild this view when it
 * is shown again.
 */
using System;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Interfaces;
using PelvaZo.Models;
using Draberia.Protection.Interop;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace PelvaZo.ViewModels
{
    public class ScheduleScanTimeDateViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IScannerController _scanController;
        private readonly ILicenseService _licenseService;
        /// <summary>
        /// Parameters received through navigation or created from the scan type; the schedule
        /// command changes this same instance before passing it to the controller.
        /// </summary>
        private ScanParameters _scanParameters;
        private _ScanType _scanType;

        /// <summary>
        /// Every value of the frequency enum in declaration order, bound as the choices for Repeat;
        /// the constructor selects the first one as the default.
        /// </summary>
        private readonly _ScheduleFrequency[] _repeats;
        private _ScheduleFrequency _repeat;

        private DateTime _startDateTime;

        private bool _autoClean;
        private bool _autoRestart;
        private bool _recovery;
        private bool _scanForRootkits;
        private bool _scanWithinArchives;

        private bool _editingMode;
        /// <summary>
        /// Id of the scheduled scan being edited, captured in InitializeValues and used as the key
        /// when the schedule command updates instead of adding.
        /// </summary>
        private string _editScanParametersId;

        private bool _useSmartScan;
        private bool _smartScanEnabled;

        // scans to edit
        private ScanParameters _originalScanParameters;
        /// <summary>
        /// Set only when navigation carried scanToEdit; OnBackCommand passes it back so the
        /// configure modal can keep editing the same scan.
        /// </summary>
        private ScheduledScan _scanToEdit;

        public ScheduleScanTimeDateViewModel(IEventAggregator eventAggregator, IScannerController scanController, ILicenseService licenseService)
        {
            _eventAggregator = eventAggregator;
            _scanController = scanController;
            _licenseService = licenseService;
            _repeats = Enum.GetValues<_ScheduleFrequency>();
            _repeat = _repeats[0];
        }

        private DelegateCommand _backCommand;
        /// <summary>
        /// Each command is created on first access and cached, so bindings always get the same
        /// instance.
        /// </summary>
        public DelegateCommand BackCommand => _backCommand ?? (_backCommand = new DelegateCommand(OnBackCommand));

        private DelegateCommand _scheduleScanCommand;
        public DelegateCommand ScheduleScanCommand => 
            _scheduleScanCommand ?? (_scheduleScanCommand = new DelegateCommand(OnScheduleScanCommand));

        private DelegateCommand<string> _closeCommand;
        public DelegateCommand<string> CloseCommand => _closeCommand ?? (_closeCommand = new DelegateCommand<string>(OnCloseCommand));

        /// <summary>
        /// False lets the region remove this view when it is navigated away from, so each visit
        /// builds a new instance and InitializeValues starts from scratch.
        /// </summary>
        public bool KeepAlive => false;

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            InitializeValues(navigationContext.Parameters);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public _ScanType ScanType
        {
            get => _scanType;
            set => SetProperty(ref _scanType, value);
        }

        public bool AutoRestart
        {
            get => _autoRestart;
            set => SetProperty(ref _autoRestart, value);
        }

        public bool AutoClean
        {
            get => _autoClean;
            set
            {
                SetProperty(ref _autoClean, value);
                // Auto restart depends on auto clean, so switching clean off also clears restart;
                // turning clean back on leaves restart off until it is set again.
                if (!value)
                {
                    AutoRestart = false;
                }
            }
        }

        public bool Recovery
        {
            get => _recovery;
            set => SetProperty(ref _recovery, value);
        }

        public DateTime SelectedDate
        {
            get => StartDateTime.Date;
            set
            {
                // Keeps the current hour and minute and moves only the day: a picked day at
                // midnight with a start of 14:30 gives that day at 14:30. Seconds are dropped, and
                // any time part already in value is added on top.
                StartDateTime = value.AddHours(StartDateTime.Hour).AddMinutes(StartDateTime.Minute);
            }
        }

        public DateTime StartDateTime
        {
            get => _startDateTime;
            set
            {
                // SelectedDate is derived from this value, so its change is raised too, both for
                // direct writes and for writes made through SelectedDate.
                SetProperty(ref _startDateTime, value);
                RaisePropertyChanged(nameof(SelectedDate));
            }
        }

        public _ScheduleFrequency[] Repeats => _repeats;

        public _ScheduleFrequency Repeat
        {
            get => _repeat;
            set => SetProperty(ref _repeat, value);
        }

        public bool ScanForRootkits
        {
            get => _scanForRootkits;
            set => SetProperty(ref _scanForRootkits, value);
        }

        public bool ScanWithinArchives
        {
            get => _scanWithinArchives;
            set => SetProperty(ref _scanWithinArchives, value);
        }

        public bool EditingMode
        {
            get => _editingMode;
            set => SetProperty(ref _editingMode, value);
        }

        /// <summary>
        /// Only threat scans show the archive and rootkit options.
        /// </summary>
        public bool HideAdditionalOptions => ScanType != _ScanType.SCAN_TYPE_THREAT;

        public bool UseSmartScan
        {
            get => _useSmartScan;
            set => SetProperty(ref _useSmartScan, value);
        }

        public bool SmartScanEnabled
        {
            get => _smartScanEnabled;
            set => SetProperty(ref _smartScanEnabled, value);
        }

        private void InitializeValues(NavigationParameters navigationParameters)
        {
            var timeNow = DateTime.Now;
            // The start defaults to now with seconds and fractions removed, so 09:41:37 becomes
            // 09:41 today.
            StartDateTime = DateTime.Now.Date.AddHours(timeNow.Hour).AddMinutes(timeNow.Minute);

            // smart scan
            SmartScanEnabled = _licenseService.HasPremiumFeatures;
            // Smart scan is offered and preselected only with premium features; an edited scan
            // later overrides the selection from its own flags.
            UseSmartScan = _licenseService.HasPremiumFeatures;

            if (navigationParameters.ContainsKey("scanType"))
            {
                // A missing scanType falls back to a threat scan; the type also decides which
                // parameters are created below when none are passed.
                ScanType = navigationParameters.GetValue<_ScanType>("scanType");
            }
            else
            {
                ScanType = _ScanType.SCAN_TYPE_THREAT;
            }

            // HideAdditionalOptions does not raise its own change, so it is raised here after
            // ScanType is set.
            RaisePropertyChanged(nameof(HideAdditionalOptions));

            // get or create new scan parameters
            if (navigationParameters.ContainsKey("scanParameters"))
            {
                _scanParameters = navigationParameters.GetValue<ScanParameters>("scanParameters");
            }
            else
            {
                _scanParameters = _scanController.CreateScanParameters(ScanType);
            }

            // editing an existing scheduled scan
            if (navigationParameters.ContainsKey("scanToEdit"))
            {
                // Editing needs origScanParameters alongside scanToEdit; the option checkboxes are
                // filled from the original parameters, while the schedule fields come from the
                // scheduled scan.
                _scanToEdit = navigationParameters.GetValue<ScheduledScan>("scanToEdit");
                _originalScanParameters = navigationParameters.GetValue<ScanParameters>("origScanParameters");
                _editScanParametersId = _scanToEdit.Id;
                EditingMode = true;

                // AutoRestart is assigned before AutoClean; if the original has clean off, the
                // AutoClean setter then clears restart again.
                AutoRestart = _originalScanParameters.AutoRestart;
                AutoClean = _originalScanParameters.AutoClean;
                ScanWithinArchives = _originalScanParameters.ScanArchives;
                ScanForRootkits = _originalScanParameters.ScanRootkit;

                Repeat = _scanToEdit.Frequency;
                Recovery = _scanToEdit.RecoveryEnabled;
                // Set after the default above, so an edited scan keeps its stored start time
                // instead of now.
                StartDateTime = _scanToEdit.StartTime;
                // Any non-zero flag value counts as smart scan on, matching SetScanSchedule, which
                // writes 1 or 0.
                UseSmartScan = _scanToEdit.SmartScanFlags != 0;
            }
        }

        private void OnBackCommand()
        {
            // The route back depends on the type stored in the scan parameters, not on the
            // ScanType property.
            var scanType = _scanParameters.ScanType;

            // Quick or Threat scans don't allow for additional options, so go back to Calendar UI
            if (scanType == _ScanType.SCAN_TYPE_CUSTOM)
            {
                // For a new custom scan the configure modal is told to load the current
                // parameters, so the options chosen there are kept.
                var parameters = new NavigationParameters {{"scanType", scanType}, {"scanParameters", _scanParameters}, {"loadScanParameters", true}};

                if (EditingMode)
                {
                    // When editing, the parameter set is replaced so the configure modal receives
                    // the scheduled scan and the original parameters, and the type comes from the
                    // scheduled scan.
                    parameters = new NavigationParameters
                    {
                        {"scanType", _scanToEdit.ScanType},
                        {"scanToEdit", _scanToEdit},
                        {"scanParameters", _scanParameters},
                        {"origScanParameters", _originalScanParameters}
                    };
                }

                _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(Enums.Enums.SecondaryModalType.ScheduleScanConfigure, parameters);
            }
            else
            {
                // Other types reopen the ScheduleScan modal with no parameters.
                _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(Enums.Enums.SecondaryModalType.ScheduleScan);
            }
        }

        /// <summary>
        /// The held parameters are updated before the schedule is built and sent, so the controller
        /// receives the options chosen here; the modal closes only after the controller call
        /// returns.
        /// </summary>
        private void OnScheduleScanCommand()
        {
            // update scan parameters
            UpdateScanParameters(_scanParameters);

            // create scan options for scheduling scans
            var scanSchedule = new ScanSchedule();
            SetScanSchedule(scanSchedule);

            if (_editingMode)
            {
                // Editing replaces the schedule and parameters stored under the saved Id instead
                // of creating a second scheduled scan.
                _scanController.UpdateScheduledScan(_editScanParametersId, scanSchedule, _scanParameters);
            }
            else
            {
                _scanController.AddScheduledScan(scanSchedule, _scanParameters);
            }

            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }

        private void OnCloseCommand(string automationId)
        {
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }

        private void UpdateScanParameters(ScanParameters scanParameters)
        {
            scanParameters.AutoClean = AutoClean;
            // Restart is stored only together with clean: with clean off and restart on, restart
            // is saved as false.
            scanParameters.AutoRestart = AutoClean && AutoRestart;

            // the below are only avail to threat scans
            if (ScanType == _ScanType.SCAN_TYPE_THREAT)
            {
                // For other scan types, the archive and rootkit values already in the parameters
                // are left as they are.
                scanParameters.ScanArchives = ScanWithinArchives;
            }

            // rootkit scan only available on threat scans
            if (ScanType == _ScanType.SCAN_TYPE_THREAT)
            {
                scanParameters.ScanRootkit = ScanForRootkits;
            }
        }

        private void SetScanSchedule(ScanSchedule scanSchedule)
        {
            scanSchedule.StartTime = StartDateTime;
            scanSchedule.Frequency = Repeat;
            // Recurrence is fixed at 1, and the update and license checks are always requested;
            // only the start, frequency, recovery and smart scan come from the UI.
            scanSchedule.Recurrence = 1;
            scanSchedule.RecoveryEnabled = Recovery;
            scanSchedule.CheckForUpdates = true;
            scanSchedule.CheckLicenseState = true;

            // Convert.ToInt32 turns the flag into 1 for true and 0 for false.
            scanSchedule.SmartScanFlags = Convert.ToInt32(UseSmartScan);
        }
    }
}
