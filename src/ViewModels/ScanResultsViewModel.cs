/*
 * Backs the scan results page: when navigated to, it reads the scan state from the scan service,
 * loads the saved report into the inherited result fields, records a "Show ScanSummary" analytics
 * event and may open a drawer view or a dialog. Clean-state and display-language handlers are
 * attached on arrival and detached on leaving, so they run only while this page is shown. The
 * report path and HasLastScan set during navigation are what later gate and feed the View Report
 * command. The commands, the dialog callbacks and the drawer navigation callback all report back
 * through the event aggregator, the scan service or the Iris target service.
 */
using System;
using System.Threading.Tasks;
using Draberia.Protection.Interop;
using PelvaZo.Core.Extensions;
using PelvaZo.Core.Interfaces;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Interfaces;
using PelvaZo.Iris.Extensions;
using PelvaZo.Models;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Iris.Models.ControlStatementChain;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// Implements IAsyncNavigationAware, so Prism awaits OnNavigatedToAsync and
    /// OnNavigatedFromAsync as the page is entered and left.
    /// </summary>
    public class ScanResultsViewModel : ScanResultInfoModel, IAsyncNavigationAware
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IScanService _scanService;
        private readonly ICleanService _cleanService;
        private readonly IOSFacilities _osFacilities;
        private readonly IDialogService _dialogService;
        private readonly IHistoryService _historyService;
        private readonly IPoliciesService _policiesService;
        private readonly IAmplitudeService _amplitudeService;
        private readonly IRegionManager _regionManager;
        private readonly IIrisTargetService _irisTargetService;
        private readonly ILogger _logger;

        private DelegateCommand _viewReportCommand;
        private DelegateCommand _doneCommand;

        private _ScanType _scanType;       
        private bool _hasLastScan;
        private bool _showIrisTemplate;
        /// <summary>
        /// Set only when a completed scan's report path is read, upper-cased, and reused as the
        /// filePath for the report modal.
        /// </summary>
        private string _reportPath;
        /// <summary>
        /// Passed to the report modal as its rootTelemetry parameter.
        /// </summary>
        private readonly string _rootTelemetry = "ScanResultsPage";

        public ScanResultsViewModel(IEventAggregator eventAggregator,
                                    IScanService scanService, IHistoryService historyService,
                                    ICleanService cleanService, IOSFacilities osFacilities,
                                    IDialogService dialogService, IPoliciesService policiesService,                                    
                                    IAmplitudeService amplitudeService,
                                    ILoggerFactory loggerFactory,
                                    IRegionManager regionManager,
                                    IIrisTargetService irisTargetService)
        {
            _eventAggregator = eventAggregator;
            _scanService = scanService;
            _dialogService = dialogService;
            _historyService = historyService;
            _cleanService = cleanService;
            _osFacilities = osFacilities;
            _policiesService = policiesService;
            _amplitudeService = amplitudeService;
            _logger = loggerFactory.CreateLogger<ScanResultsViewModel>();
            _regionManager = regionManager;
            _irisTargetService = irisTargetService;
        }

        #region Public Properties

        public _ScanType ScanType
        {
            get => _scanType;
            set => SetProperty(ref _scanType, value);
        }

        public bool HasLastScan
        {
            get => _hasLastScan;
            set => SetProperty(ref _hasLastScan, value);
        }

        public bool ShowIrisTemplate
        {
            get => _showIrisTemplate;
            set => SetProperty(ref _showIrisTemplate, value);
        }

        #endregion

        #region Commands

        public DelegateCommand DoneCommand
        {
            // Created on first access and cached, so bindings always get the same instance.
            get { return _doneCommand ??= new DelegateCommand(DoneCommandExecution); }
        }

        public DelegateCommand ViewReportCommand
        {
            // ObservesCanExecute re-queries CanExecute whenever HasLastScan raises PropertyChanged
            // through SetProperty, so the button stays disabled while no report has loaded.
            get { return _viewReportCommand ??= new DelegateCommand(OnViewReportCommand).ObservesCanExecute(() => HasLastScan); }
        }

        #endregion

        #region Prism Navigation

        public async Task OnNavigatedToAsync(NavigationContext navigationContext)
        {
            // Paired with the removals in OnNavigatedFromAsync; without them each visit would
            // attach another copy of the handlers.
            _cleanService.CleanStateChanged += OnCleanStateChanged;
            _policiesService.DisplayLanguageChanged += OnDisplayLanguageChanged;

            // Set defaults at the start
            DetectionsIgnored = "0";
            // Reset before anything else, so a scan that is not complete still shows zero counts
            // rather than values left from an earlier visit.
            DetectionsQuarantined = "0";
            bool hasScanThreats = false;
            bool hasQuarantinedItem = false;
            var scanState = _scanService.GetScanState();
            // Only these two states load a report; an error state or any other state skips
            // straight to the analytics event.
            var scanComplete = scanState == ScanState.ScsComplete || scanState == ScanState.ScsCompletedWithThreats;
            if (scanComplete)
            {
                ScanType = _scanService.GetScanType();

                HistoryReport<ReportDetails> lastReport = null;
                try
                {
                    // The same upper-cased string is used both for the history lookup and, later,
                    // as the report modal's file path.
                    _reportPath = _scanService.GetIntermediateScanResults().ToUpperInvariant();
                    lastReport = await _historyService.GetReportDetailsAsync(_reportPath);
                    UpdateUI(lastReport);
                    HasLastScan = true;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, "Error loading last scan report.");
                    HasLastScan = false;
                }

                // Check if there were threats found during the scan
                hasScanThreats = _scanService.GetScanDetails()?.NumThreatsDetected > 0;
                // Check any items quarantined
                hasQuarantinedItem = lastReport?.ReportContent?.ObjectsQuarantined > 0;

                // The target id depends only on whether threats were found.
                var targetId = hasScanThreats ? 500011 :
                                                500012;
                // With an active target, the event carries the message's properties plus the two
                // flags and the drawer is opened; otherwise the same event name carries only the
                // flags.
                if (_irisTargetService.TryGetActiveTarget(targetId, out var template, out var message))
                {
                    var eventProps = message.ToAmplitudeEventProperties();
                    eventProps.ThreatsFound = hasScanThreats.ToLowercaseString();
                    eventProps.ThreatsQuarantined = hasQuarantinedItem.ToLowercaseString();

                    _amplitudeService.AddEvent("Show ScanSummary", eventProps);
                    ShowIrisDrawer(targetId, template, message);
                }
                else
                {
                    _amplitudeService.AddEvent("Show ScanSummary",
                                               new AmplitudeEventProperties()
                                               {
                                                   ThreatsFound = hasScanThreats.ToLowercaseString(),
                                                   ThreatsQuarantined = hasQuarantinedItem.ToLowercaseString()
                                               });
                }
                lastReport = null;
            }
            else
            {
                // Neither flag is set on this path, so both are always sent as false.
                _amplitudeService.AddEvent("Show ScanSummary",
                                           new AmplitudeEventProperties()
                                           {
                                               ThreatsFound = hasScanThreats.ToLowercaseString(),
                                               ThreatsQuarantined = hasQuarantinedItem.ToLowercaseString()
                                           });

                // Only the error state shows a dialog; any other incomplete state just records the
                // event.
                if (scanState == ScanState.ScsError)
                {
                    HasLastScan = false;
                    ShowScanErrorDialog();
                }
            }

            // A pending delete-on-reboot takes precedence, so the showScanReport parameter is
            // ignored whenever that dialog is shown.
            if (_cleanService.IsDORRequired())
            {
                ShowDeleteOnRebootDialog();
            }
            else
            {
                bool showReport;
                // The report opens only if the parameter is present and true.
                if (navigationContext.Parameters.TryGetValue("showScanReport", out showReport) && showReport)
                {
                    ShowScanReport();
                }
            }
        }

        /// <summary>
        /// Always true, so Prism reuses this instance instead of creating a new view model on each
        /// navigation.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Records the close event and detaches the handlers attached in OnNavigatedToAsync.
        /// </summary>
        public Task OnNavigatedFromAsync(NavigationContext navigationContext)
        {
            _amplitudeService.AddEvent("Close ScanSummary");

            _cleanService.CleanStateChanged -= OnCleanStateChanged;
            _policiesService.DisplayLanguageChanged -= OnDisplayLanguageChanged;

            return Task.CompletedTask;
        }

        #endregion

        #region Event Handlers

        private void ShowScanReport()
        {
            // Without a loaded report there is no valid path to pass, so nothing is published.
            if (!HasLastScan)
            {
                return;
            }
            NavigationParameters parameters = new NavigationParameters
            {
                { "title", TranslationService.GetValue("ScanReport") },
                { "filePath", _reportPath },
                { "rootTelemetry", _rootTelemetry }
            };

            // The secondary modal receives the title, the report path and the telemetry root.
            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(SecondaryModalType.ScanReport, parameters);
        }

        private void OnViewReportCommand()
        {
            ShowScanReport();
        }

        /// <summary>
        /// Shuts down the scan service and then closes the primary modal hosting this page.
        /// </summary>
        private void DoneCommandExecution()
        {
            // Assume we've completed here.
            _scanService.ShutdownAsync();
            _eventAggregator.GetEvent<ClosePrimaryModalEvent>().Publish();
        }

        private void OnCleanStateChanged(CleanStateChangeDetails cleanDetails)
        {
            // Only default-client updates change the counts. Ignored is the total minus the
            // remediated items: with _totalDetections 5 and NumRemediatedItems 3, quarantined
            // becomes "3" and ignored "2".
            if (cleanDetails.ClientType == _ClientType.CT_DEFAULT)
            {
                DetectionsQuarantined = cleanDetails.NumRemediatedItems.ToString();
                DetectionsIgnored = (_totalDetections - cleanDetails.NumRemediatedItems).ToString();
            }
        }

        private void OnDisplayLanguageChanged(string languageCode)
        {
            // Raising ScanType again makes bindings that display it re-read it after a language
            // switch, even though the value itself is unchanged.
            RaisePropertyChanged(nameof(ScanType));
        }

        #endregion

        #region Private Methods
        
        /// <summary>
        /// A single OK button; whatever the result, the callback closes the primary modal and shuts
        /// down the scan service.
        /// </summary>
        private void ShowScanErrorDialog()
        {
            var parameters = new DialogParameters
            {
                { "header", TranslationService.GetValue("ScanError") },
                { "title", TranslationService.GetValue("ScanError") },
                { "body", TranslationService.GetValue("ScanErrorDesc") },
                { "buttonTextPrimary", TranslationService.GetValue("Ok") },
                { "buttonResultPrimary", ButtonResult.OK },
                { "showSecondaryButton", false },
                { "height", 240 },
                { "width", 456 },
                { "automationID", "dialogScanError" }
            };

            _dialogService.ShowDialog("SimpleDialog", parameters, result =>
            {
                _eventAggregator.GetEvent<ClosePrimaryModalEvent>().Publish();
                _scanService.ShutdownAsync();                
                return;
            });
        }

        /// <summary>
        /// Offers Yes and No; the callback acts only on Yes.
        /// </summary>
        private void ShowDeleteOnRebootDialog()
        {
            var parameters = new DialogParameters
            {
                { "header", "Draberia" },
                { "body", $"{TranslationService.GetValue("RebootRequiredToCompleteQuarantineLog")} {Environment.NewLine}{Environment.NewLine}{TranslationService.GetValue("RebootRequiredToCompleteQuarantineRestart")}" },
                { "title", TranslationService.GetValue("RebootRequired") },
                { "buttonTextPrimary", TranslationService.GetValue("Yes") },
                { "buttonTextSecondary", TranslationService.GetValue("No") },
                { "buttonResultPrimary", ButtonResult.Yes },
                { "buttonResultSecondary", ButtonResult.No },
                { "height", 240 },
                { "width", 456 },
                { "automationID", "dialogRebootRequiredToCompleteQuarantine" }
            };

            _dialogService.ShowDialog("SimpleDialog", parameters, result =>
            {
                if (result.Result == ButtonResult.Yes)
                {
                    // Restarts the machine so the pending quarantine can finish.
                    _osFacilities.RestartComputer();
                }
                return;
            });
        }

        /// <summary>
        /// ShowIrisTemplate is set before navigating so the drawer is visible, then reset on
        /// failure; the target is marked as shown only when navigation reports success.
        /// </summary>
        private void ShowIrisDrawer(int targetId, Template template, Message message)
        {
            ShowIrisTemplate = true;

            _regionManager.RequestNavigate("IrisScannerDrawerContentRegion", "ScanSummaryIrisTemplateView", navigationCallback =>
            {
                // A null callback is treated as a failed navigation.
                if (navigationCallback is null)
                {
                    _logger.Error("Failed to navigate to ScanSummaryIrisTemplateView");
                    ShowIrisTemplate = false;
                    return;
                }

                if (navigationCallback.Error is not null)
                {
                    _logger.Error(navigationCallback.Error, $"Failed to load ScanSummaryIrisTemplateView for targetId [{targetId}]");
                    ShowIrisTemplate = false;
                    return;
                }

                // Comparing with true rules out both a false and a null result.
                if (navigationCallback.Result == true)
                {
                    _irisTargetService.TargetWasShown(targetId);
                }
            }, new NavigationParameters
            {
                { "targetId", targetId },
                { "template", template },
                { "message", message }
            });
        }

        #endregion
    }
}
