/*
 * Backs the scanner card on the dashboard. It keeps the scan state and phase from
 * ScanStateOrPhaseChangedEvent, delivered on the UI thread, and seeds the state from the scan
 * service at construction. Each state set re-raises the text and button flags derived from it.
 * LastScan shows the phase while a scan runs, a paused text while paused, and otherwise a
 * localized relative age of the last scan. The commands open the scanner modal with navigation
 * parameters that pick its tab and page; the scan command also starts a malware scan unless the
 * navigator asks for the threats page.
 */
using System;
using PelvaZo.Events;
using PelvaZo.Services;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using static PelvaZo.Enums.Enums;
using PelvaZo.Navigation;
using PelvaZo.Enums;
using Draberia.Protection.Interop;
using PelvaZo.UICommon;
using PelvaZo.Core.Events;
using PelvaZo.Services.Dto.Models;

namespace PelvaZo.ViewModels
{
    public class ScannerCardViewModel : BindableBase
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IScanService _scanService;
        private readonly IScannerController _scannerController;
        private readonly IPoliciesService _policiesService;
        private readonly IDialogService _dialogService;
        private readonly IScannerNavigator _scannerNavigator;
        private readonly IAmplitudeService _amplitudeService;

        private DelegateCommand<string> _scanCommand;
        private DelegateCommand<string> _resumeCommand;
        private DelegateCommand<string> _cardClickedCommand;
        private DelegateCommand<string> _advancedScanCommand;
        private DelegateCommand<string> _settingsCommand;

        /// <summary>
        /// Written only by the event handler, so until the first event it holds its default value;
        /// the constructor seeds ScanState but not this.
        /// </summary>
        private _ScanPhase _scanPhase;
        private ScanState _scanState;

        private readonly string _rootTelemetry = "Dashboard.scannerCard";

        public ScannerCardViewModel(
            IEventAggregator eventAggregator,
            IScanService scanService,
            IScannerController scannerController,
            IPoliciesService policiesService,
            IDialogService dialogService,
            IScannerNavigator scannerNavigator,
            IAmplitudeService amplitudeService)
        {
            _eventAggregator = eventAggregator;
            _scanService = scanService;
            _scannerController = scannerController;
            _policiesService = policiesService;
            _dialogService = dialogService;
            _scannerNavigator = scannerNavigator;
            _amplitudeService = amplitudeService;

            _policiesService.DisplayLanguageChanged += OnLanguageChanged;

            // ThreadOption.UIThread makes the handler, and so the PropertyChanged calls in the
            // ScanState setter, run on the UI thread.
            _eventAggregator.GetEvent<ScanStateOrPhaseChangedEvent>().Subscribe(scan =>
            {
                // _scanPhase is assigned before the ScanState setter raises LastScan, so the
                // in-progress text shows the phase of this notification.
                _scanPhase = scan.ScanPhase;
                ScanState = scan.ScanState;
            }, ThreadOption.UIThread);

            // Seeds the current state so the card is correct before any event arrives; this goes
            // through the setter and raises the dependent properties.
            ScanState = _scanService.GetScanState();
        }

        public string LastScan
        {
            get
            {
                switch (ScanState)
                {
                    case ScanState.InProgress:
                        return UiUtils.ToLocalizedScanPhaseString(_scanPhase);
                    case ScanState.Paused:
                        return TranslationService.GetValue("ScanPaused");
                    default:
                        // Every other state, including Completed, Stopped and Failed, shows the
                        // relative time of the last scan.
                        return GetLastScanText(_scannerController.GetLastScanTime());
                }
            }
        }

        public ScanState ScanState
        {
            get { return _scanState; }
            set
            {
                // SetProperty raises only on an actual change, but the next two raises run on
                // every set. A phase-only event that sets the same state still refreshes LastScan.
                SetProperty(ref _scanState, value);
                RaisePropertyChanged(nameof(LastScan));
                RaisePropertyChanged(nameof(ShowAdvancedScanButton));
            }
        }

        public bool ShowAdvancedScanButton
        {
            get
            {
                // Returns true only for Completed, Stopped and Failed, which are the states that
                // fall through to last-scan text in LastScan.
                switch (ScanState)
                {
                    case ScanState.Completed:
                    case ScanState.Stopped:
                    case ScanState.Failed:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Each command is built on first read and then cached; the string argument reaches the
        /// handlers as an automation id, and only ExecuteScanCommand uses it, for telemetry.
        /// </summary>
        public DelegateCommand<string> ScanCommand => _scanCommand ??
                    (_scanCommand = new DelegateCommand<string>(ExecuteScanCommand));

        public DelegateCommand<string> ResumeCommand => _resumeCommand ??
                    (_resumeCommand = new DelegateCommand<string>(ExecuteResumeCommand));

        public DelegateCommand<string> CardClickedCommand => _cardClickedCommand ??
                    (_cardClickedCommand = new DelegateCommand<string>(ShowScannerView));

        public DelegateCommand<string> AdvancedScanCommand => _advancedScanCommand ??
                    (_advancedScanCommand = new DelegateCommand<string>(ExecuteAdvancedScanCommand));

        public DelegateCommand<string> SettingsCommand => _settingsCommand ??
                    (_settingsCommand = new DelegateCommand<string>(ExecuteSettingsCommand));

        private void OnLanguageChanged(string languageCode)
        {
            RaisePropertyChanged(nameof(LastScan));
        }

        private void ShowScannerView(string automationId)
        {
            _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.Scanner);
        }

        private void ExecuteAdvancedScanCommand(string automationId)
        {
            // When the navigator says the threats page should be shown, the modal opens on
            // Threats. Otherwise it opens on Select, with a nested parameter set that asks that
            // page to show its advanced scan choice.
            if (!_scannerNavigator.ShowThreatsPage)
            {
                _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(
                    PrimaryModalType.Scanner,
                    new NavigationParameters()
                    {
                        { "tab", ScannerTab.ScanStatus },
                        { "scannerPage", Enums.ScannerEnums.ScannerPage.Select },
                        {
                            "pageNavigationParameters", new NavigationParameters()
                            {
                                { "showAdvancedScanSelect", true },
                            }
                        },
                    });
            }
            else
            {
                _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(
                    PrimaryModalType.Scanner,
                    new NavigationParameters()
                    {
                        { "tab", ScannerTab.ScanStatus },
                        { "scannerPage", Enums.ScannerEnums.ScannerPage.Threats },
                    });
            }
        }

        private void ExecuteSettingsCommand(string automationId)
        {
            // The gate here uses the scheduler feature, not the real-time protection one, before
            // opening the scanner settings page.
            if (!TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, _TamperProtectionFeature.SelfProtSchScheduler))    
            {
                _eventAggregator.GetEvent<MainContentRegionNavigationRequested>()
                    .Publish(IMainContentRegionNavigationParams.Settings(Core.Enums.SettingsPage.Scanner));
            }
        }

        private void ExecuteScanCommand(string automationId)
        {
            // When the threats page is due, no scan starts and no Start Scan event is sent; the
            // modal only opens on Threats.
            if (!_scannerNavigator.ShowThreatsPage)
            {
                _amplitudeService.AddEvent("Start Scan", new AmplitudeEventProperties
                {
                    Source = _rootTelemetry + "." + automationId,
                    ScanTrigger = "manual",
                    ScanType = "threat",
                });

                // The scan starts before the modal opens, and the modal gets only the ScanStatus
                // tab with no scannerPage.
                _scanService.StartScan(_scanService.GetScanParameters(_ScanType.ST_MALWARE));
                _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.Scanner, new NavigationParameters
                {
                    { "tab", ScannerTab.ScanStatus },
                });
            }
            else
            {
                _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.Scanner, new NavigationParameters
                {
                    { "tab", ScannerTab.ScanStatus },
                    { "scannerPage", Enums.ScannerEnums.ScannerPage.Threats },
                });
            }
        }

        private void ExecuteResumeCommand(string automationId)
        {
            // The modal is opened on the Progress page first, and only then is the scan resumed.
            _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.Scanner, new NavigationParameters
            {
                { "tab", ScannerTab.ScanStatus },
                { "scannerPage", Enums.ScannerEnums.ScannerPage.Progress },
            });

            _scanService.ResumeScan();
        }

        /// <summary>
        /// Returns "StartFirstScan" for a null time, and otherwise "LastScan" followed by a
        /// lower-cased relative age.
        /// </summary>
        private static string GetLastScanText(DateTime? lastScanTime)
        {
            if (!lastScanTime.HasValue)
            {
                return TranslationService.GetValue("StartFirstScan");
            }
            // DateTime.Now is local time, and every comparison below uses .Date, so the time of
            // day never counts.
            var now = DateTime.Now;
            var lastScan = lastScanTime.Value;
            // Checked first: if the scan fell on the same day one month back, the text is one
            // month ago. AddMonths clamps to month ends, so on March 31 in a non-leap year it
            // gives February 28, and a scan on that day matches.
            if (now.AddMonths(-1).Date == lastScan.Date)
            {
                return TranslationService.GetValue("LastScan") + " "
                    + TranslationService.GetValue("OneMonthAgo").ToLower();
            }
            // Both operands are midnight values, so TotalDays is a whole number and the Math.Floor
            // below leaves it unchanged.
            var dateDifference = (now.Date - lastScan.Date);
            // A calendar month count, for example now March 2 and last scan January 31 gives 2
            // months ago, even though only 30 days have passed. Within one month (the 1st to the
            // 31st) the count is 0, so the days are shown.
            var monthDifference = (now.Year - lastScan.Year) * 12 + now.Month - lastScan.Month;
            // Branches are tried in order. A future scan gives TotalDays of 0 or less and reads
            // Today; 1 reads Yesterday; under 30 days, or any count inside the same calendar
            // month, gives the day count. Worked cases: March 31 and March 1 give "30 days ago"
            // through monthDifference 0. April 15 and March 10 (36 days, 1 month) give
            // MoreThanOneMonthAgo. April 15 and February 20 (54 days, 2 months) give
            // MoreThanXMonthsAgo with 2.
            var lastScanAgoText =
                dateDifference.TotalDays <= 0 ? TranslationService.GetValue("Today") :
                dateDifference.TotalDays == 1 ? TranslationService.GetValue("Yesterday") :
                dateDifference.TotalDays < 30 || monthDifference == 0 ? string.Format(TranslationService.GetValue("XDaysAgo"),
                    Math.Floor(dateDifference.TotalDays)) :
                monthDifference == 1 ? TranslationService.GetValue("MoreThanOneMonthAgo") :
                string.Format(TranslationService.GetValue("MoreThanXMonthsAgo"), monthDifference);
            // ToLower uses the current culture, and the relative part is joined to the "LastScan"
            // text with one space.
            return TranslationService.GetValue("LastScan") + " " + lastScanAgoText.ToLower();
        }
    }
}
