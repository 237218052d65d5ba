/*
 * Presents the threats found by the current scan and lets the user choose which to quarantine,
 * ignore once or exclude permanently. On navigation in, it subscribes to clean-service events and
 * loads threat details from the scan service into the bound Threats collection; on navigation out,
 * it unsubscribes. A running count of selected threats, _threatsToAction, drives the three-state
 * CheckAll checkbox, decides whether the quarantine command asks for confirmation, and feeds the
 * progress text. The clean is queued with the scan's report path, and clean-state events close the
 * page and reset the selection state. Report text for the clipboard or a text file comes from the
 * history entry at that same path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Draberia.Protection.Interop;
using PelvaZo.Core.Interfaces;
using PelvaZo.Models;
using PelvaZo.Navigation;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace PelvaZo.ViewModels
{
    public class ScanThreatsViewModel : BindableBase, INavigationAware
    {
        private readonly ICleanService _cleanService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogService _dialogService;
        private readonly IScannerController _scannerController;
        private readonly IRTPService _rtpService;
        private readonly IHistoryService _historyService;
        private readonly IScanService _scanService;
        private readonly IAmplitudeService _amplitudeService;
        private readonly IFileDialogService _fileDialog;
        private readonly IOSFacilities _osFacilities;
        private readonly IScannerNavigator _scannerNavigator;
        private readonly IDetectionReportSaver _detectionReportSaver;
        /// <summary>
        /// Captured at construction, so the view model must be created on the UI thread. The Send
        /// calls below use it to run collection changes, item updates and clipboard access on that
        /// thread from event or task callbacks.
        /// </summary>
        private readonly SynchronizationContext _mainThreadContext = SynchronizationContext.Current;
        private DelegateCommand _closeCommand;
        private DelegateCommand _quarantineCommand;
        private DelegateCommand<object> _checkboxStateCommand;
        private DelegateCommand _clipboardCommand;
        private DelegateCommand _saveToTxtCommand;
        private DelegateCommand<string> _viewThreatsCommand;

        private uint _detectionsCount;
        private int _itemsScanned;
        /// <summary>
        /// Three-state: true when every threat is selected, false when none is, and null when only
        /// some are.
        /// </summary>
        private bool? _checkAll = true;
        private bool _startQuarantine;
        private ObservableCollection<ScanThreatsDataModel> _threats = new();
        private string _scanTime = "";
        /// <summary>
        /// Count of threats currently selected for quarantine. LoadCurrentScan, the CheckAll setter
        /// and OnCheckboxChecked keep it in step, and CloseQuarantinePage resets it.
        /// </summary>
        private int _threatsToAction;
        /// <summary>
        /// Incremented once per remediation event during a clean, and shown as the first number of
        /// the progress text.
        /// </summary>
        private int _threatsQuarantined;
        /// <summary>
        /// Path returned by the scan service for the current results. It is used both to queue the
        /// clean and to fetch the history report.
        /// </summary>
        private string _reportPath = "";
        private string _quarantineResults = "";
        private _ScanType _scanType;
        private readonly string _rootTelemetry = "ScanThreatsPage";

        public ScanThreatsViewModel(IEventAggregator eventAggregator, ICleanService cleanService, IDialogService dialogService,
            IScannerController scannerController, IRTPService rtpService, IHistoryService historyService,
            IScanService scanService, IAmplitudeService amplitudeService, IFileDialogService fileDialog, IOSFacilities osFacilities,
            IScannerNavigator scannerNavigator, IDetectionReportSaver detectionReportSaver)
        {
            _eventAggregator = eventAggregator;
            _cleanService = cleanService;
            _dialogService = dialogService;
            _scannerController = scannerController;
            _rtpService = rtpService;
            _historyService = historyService;
            _scanService = scanService;
            _amplitudeService = amplitudeService;
            _fileDialog = fileDialog;
            _osFacilities = osFacilities;
            _scannerNavigator = scannerNavigator;
            _detectionReportSaver = detectionReportSaver;
            // Here _threats is still empty, so this only stores the value; the item loop and the
            // counter assignment are skipped.
            CheckAll = true;
            StartQuarantine = false;
        }

        public string QuarantineResults
        {
            get => _quarantineResults;
            private set => SetProperty(ref _quarantineResults, value);
        }

        public bool StartQuarantine
        {
            get => _startQuarantine;
            set => SetProperty(ref _startQuarantine, value);
        }

        public bool? CheckAll
        {
            get => _checkAll;
            set
            {
                // A null value, the indeterminate state set by OnCheckboxChecked, leaves every
                // item as it is, so only a definite true or false is pushed to the items.
                if (value != null && _threats.Count > 0)
                {
                    // Send runs synchronously on the UI thread, so the items are updated before
                    // the counter is set below.
                    _mainThreadContext.Send(x =>
                    {
                        foreach (var detection in _threats)
                        {
                            detection.IsSelected = (bool) value;
                        }
                    }, null);
                    // The counter is set directly rather than stepped one by one; for example,
                    // with 5 threats, true gives 5 and false gives 0.
                    _threatsToAction = (bool)value ? _threats.Count : 0;
                }

                SetProperty(ref _checkAll, value);
            }
        }

        public ObservableCollection<ScanThreatsDataModel> Threats
        {
            get => _threats;
            set => SetProperty(ref _threats, value);
        }

        public uint DetectionsCount
        {
            get => _detectionsCount;
            set => SetProperty(ref _detectionsCount, value);
        }

        public string ScanTime
        {
            get => _scanTime;
            set => SetProperty(ref _scanTime, value);
        }

        public int ItemsScanned
        {
            get => _itemsScanned;
            set => SetProperty(ref _itemsScanned, value);
        }

        public _ScanType ScanType
        {
            get => _scanType;
            set => SetProperty(ref _scanType, value);
        }

        public DelegateCommand<string> ViewThreatsCommand => _viewThreatsCommand ??= new DelegateCommand<string>(ExecuteViewThreatsCommand);
        public DelegateCommand CloseCommand => _closeCommand ??= new DelegateCommand(OnCloseCommand);
        public DelegateCommand QuarantineCommand => _quarantineCommand ??= new DelegateCommand(OnQuarantineCommand);
        public DelegateCommand<object> CheckboxStateCommand => _checkboxStateCommand ??= new DelegateCommand<object>(OnCheckboxChecked);
        public DelegateCommand CopyToClipboardCommand => _clipboardCommand ??= new DelegateCommand(OnCopyToClipboard);
        public DelegateCommand SaveToTxtCommand => _saveToTxtCommand ??= new DelegateCommand(OnSaveToTxtCommand);

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _amplitudeService.AddEvent("Show ScanThreats", null);
            // Handlers are added on every navigation in and removed in OnNavigatedFrom. The pair
            // must stay balanced, or each remediation event would advance the progress count more
            // than once.
            _cleanService.CleanStateChanged += OnCleanStateChanged;
            _cleanService.ItemRemediated += OnItemRemediatedChanged;
            // LoadCurrentScan appends to _threats without clearing it; the list is emptied only by
            // CloseQuarantinePage.
            LoadCurrentScan();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this same instance when navigating back to the page,
            // so its fields carry over.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _amplitudeService.AddEvent("Close ScanThreats", null);
            _cleanService.CleanStateChanged -= OnCleanStateChanged;
            _cleanService.ItemRemediated -= OnItemRemediatedChanged;
        }

        /// <summary>
        /// async void because it is a command handler; the history lookup and the file write are
        /// awaited without blocking the UI.
        /// </summary>
        private async void OnSaveToTxtCommand()
        {
            var report = await _historyService.GetReportDetailsAsync(_reportPath);
            // A report no longer in the history has nothing to save.
            if (report == null)
            {
                return;
            }
            // The save dialog is given the report's type and detection time.
            var saveDialogResult = _detectionReportSaver.ShowSaveDialog(report.Type, report.ReportContent.DetectionDateTime);
            if (saveDialogResult.DialogResult == DialogResult.OK)
            {
                // The file is written only when the user confirms with OK; any other dialog result
                // writes nothing.
                await _fileDialog.SaveFileAsync(saveDialogResult.FileName, GetReportStr(report));
            }
        }

        private void OnCopyToClipboard()
        {
            // The continuation runs off the UI thread, so the clipboard write is sent back to the
            // captured context. A null report becomes an empty string through GetReportStr.
            _historyService.GetReportDetailsAsync(_reportPath).ContinueWith(task =>
            {
                _mainThreadContext.Send(_ =>
                {
                    Clipboard.SetText(GetReportStr(task.Result));
                }, null);
            });
        }

        /// <summary>
        /// Receives the new checkbox state of one item. The counter moves by one and CheckAll is
        /// derived from it: with 4 threats, unticking one gives 3 and CheckAll null, unticking all
        /// gives 0 and false, and ticking back to 4 gives true.
        /// </summary>
        private void OnCheckboxChecked(object state)
        {
            if ((bool)state)
            {
                _threatsToAction++;
            }
            else
            {
                _threatsToAction--;
            }

            if (_threatsToAction != 0 && _threatsToAction != _threats.Count)
            {
                // For null the CheckAll setter leaves items untouched, so this branch only changes
                // the checkbox display.
                if (CheckAll != null)
                {
                    CheckAll = null;
                }
            }
            else if (_threatsToAction == 0)
            {
                // Setting false here, or true below, also re-applies that value to every item
                // through the CheckAll setter, which already matches their state.
                CheckAll = false;
            }
            else if (_threatsToAction == _threats.Count)
            {
                CheckAll = true;
            }
        }

        private void OnCloseCommand()
        {
            // Asks for confirmation before leaving the page without quarantining; only the Yes
            // result closes the page and clears the list.
            DialogParameters confirmDialogParams = new()
            {
                {"title",                (TranslationService.GetValue("Skipquarantine")) },
                {"header",               (TranslationService.GetValue("CancelThreatDialogHeader")) },
                {"body",                 (TranslationService.GetValue("CancelThreatDialogDescr")) },
                {"buttonTextPrimary",    (TranslationService.GetValue("Closeresult")) },
                {"buttonTextSecondary",  (TranslationService.GetValue("Cancel")) },
                {"threatsCount",         _threats.Count },
                {"rootTelemetry",        _rootTelemetry},
            };
            _dialogService.ShowDialog("SkipThreatsDialog", confirmDialogParams, r =>
            {
                if (r.Result == ButtonResult.Yes)
                {
                    CloseQuarantinePage();
                }
            });
        }

        private void OnQuarantineCommand()
        {
            // With every threat selected, the clean is queued at once with no ignored list.
            // Otherwise the user must first decide what happens to the unselected ones.
            if (_threatsToAction == _threats.Count)
            {
                StartQuarantine = true;
                _cleanService.QueueClean(_ClientType.PELVAZO_CLIENT, "PelvaZo", _reportPath);
            }
            else
            {
                DialogParameters confirmDialogParams = new()
                {
                    {"title",                (TranslationService.GetValue("Ignorethreats")) },
                    {"header",               (TranslationService.GetValue("QuarantineThreatDialogHeader")) },
                    {"body",                 (TranslationService.GetValue("QuarantineThreatDialogBody")) },
                    {"buttonTextPrimary",    (TranslationService.GetValue("Ignoreonce")) },
                    {"buttonTextSecondary",  (TranslationService.GetValue("Cancel")) },
                    {"buttonTextTertiary",   (TranslationService.GetValue("Alwaysignore")) },
                    {"threatsCount",         _threats.Count - _threatsToAction},
                    {"rootTelemetry",        _rootTelemetry},
                };
                _dialogService.ShowDialog("SkipThreatsDialog", confirmDialogParams, r =>
                {
                    // Yes skips the unselected threats for this clean only. Ignore first adds them
                    // as permanent exclusions. Any other result does nothing.
                    if (r.Result == ButtonResult.Yes)
                    {
                        CleanUpThreats();
                    }
                    else if (r.Result == ButtonResult.Ignore)
                    {
                        AddScanExclusions();
                        CleanUpThreats();
                    }
                });
            }
        }

        /// <summary>
        /// Adds every unselected threat as a scanner exclusion keyed by its location. It is also
        /// added as a real-time protection exclusion when the mapped type is FILE or FOLDER.
        /// </summary>
        private void AddScanExclusions()
        {
            foreach (var detection in _threats.Where(item => !item.IsSelected).ToList())
            {
                // Object types without a matching exclusion type, and any type not listed, fall
                // back to FILE, so they also reach the real-time protection exclusions.
                _ScanExclusionType type = _ScanExclusionType.FILE;
                switch (detection.ObjectType)
                {
                    case _ScanObjectType.FILE:
                        type = _ScanExclusionType.FILE;
                        break;
                    case _ScanObjectType.FOLDER:
                        type = _ScanExclusionType.FOLDER;
                        break;
                    case _ScanObjectType.PROCESS:
                        type = _ScanExclusionType.PROCESS;
                        break;
                    case _ScanObjectType.MODULE:
                        type = _ScanExclusionType.MODULE;
                        break;
                    case _ScanObjectType.ARCHIVE:
                    case _ScanObjectType.STARTUPITEM:
                    case _ScanObjectType.REGISTRYKEY:
                    case _ScanObjectType.INTERNET_URL:
                        type = _ScanExclusionType.FILE;
                        break;
                }

                _scannerController.AddScanExclusion(type, detection.Location);
                if (type == _ScanExclusionType.FILE || type == _ScanExclusionType.FOLDER)
                {
                    _rtpService.AddExclusion(type, detection.Location);
                }
            }
        }

        private void OnCleanStateChanged(CleanStateChangeDetails details)
        {
            // Only events whose client type is at or below SCANNER_CLIENT in the enum order are
            // handled; others are ignored.
            if (details.ClientType <= _ClientType.SCANNER_CLIENT)
            {
                // Completion and each listed error state end the same way, by closing the page;
                // other states leave it open.
                switch (details.CleanState)
                {
                    case _CleanState.CLEAN_STATE_ERROR_GENERAL:
                    case _CleanState.CLEAN_STATE_ERROR_MALWAREDELETEFAILED:
                    case _CleanState.CLEAN_STATE_ERROR_LOCKDOWN:
                    case _CleanState.CLEAN_STATE_COMPLETED:
                        CloseQuarantinePage();
                        break;
                }
            }
        }

        private void OnItemRemediatedChanged(ItemRemediatedDetails details)
        {
            if (details.ClientType <= _ClientType.SCANNER_CLIENT)
            {
                // The pre-increment makes the text include this item; for example, the third event
                // shows 3 of _threatsToAction.
                QuarantineResults = GetQuarantineResultStr(++_threatsQuarantined);
            }
        }

        /// <summary>
        /// Returns the page to its initial state so the next scan loads into an empty list with
        /// CheckAll true. The list is cleared first, so the CheckAll setter below finds no items
        /// and only stores the value.
        /// </summary>
        private void CloseQuarantinePage()
        {
            // Cleared on the UI thread because this can run from a clean-service event.
            _mainThreadContext.Send(x => { _threats.Clear(); }, null);
            _scannerNavigator.CloseThreatsPage();
            CheckAll = true;
            _threatsQuarantined = 0;
            _threatsToAction = 0;
            StartQuarantine = false;
            QuarantineResults = "";
        }

        private void CleanUpThreats()
        {
            // With nothing selected there is nothing to clean, so the page closes without
            // queueing.
            if (_threatsToAction == 0)
            {
                CloseQuarantinePage();
                return;
            }

            // Shows the starting progress, the current quarantined count against the selected
            // count, before the clean begins.
            QuarantineResults = GetQuarantineResultStr(_threatsQuarantined);
            StartQuarantine = true;
            // Collects the trace ids of unselected threats, which are passed to the clean service
            // with the report path.
            var ignoredTraceIds = new List<string>();
            foreach (var detection in _threats)
            {
                if (!detection.IsSelected)
                {
                    ignoredTraceIds.Add(detection.TraceId);
                }
            }

            _cleanService.QueueClean(_ClientType.PELVAZO_CLIENT, "PelvaZo", _reportPath, ignoredTraceIds.ToArray());
        }

        private string GetQuarantineResultStr(int threatsQuarantined)
        {
            // The translated format takes two arguments: items quarantined so far and items
            // selected.
            return string.Format((TranslationService.GetValue("NumOfThreatsQuarantined")), threatsQuarantined, _threatsToAction);
        }

        private string GetReportStr(HistoryReport<ReportDetails> reportEntry)
        {
            // A null report yields empty text instead of a generated report.
            return reportEntry != null ? ReportUtils.GenerateReport(reportEntry) : "";
        }

        private void LoadCurrentScan()
        {
            // The path is kept for queueing the clean and for reading the report later.
            _reportPath = _scanService.GetIntermediateScanResults();
            var scanDetails = _scanService.GetScanDetails();
            // Threat ids are fetched one by one, from 0 up to the detected count.
            for (uint id = 0; id < scanDetails.NumThreatsDetected; ++id)
            {
                var details = _scanService.GetThreatDetails(id);
                _threats.Add(new ScanThreatsDataModel(
                    details.ThreatName,
                    details.ObjectType,
                    details.ObjectName,
                    details.TraceId));
            }

            // The counter starts at the full count, matching CheckAll's initial true.
            _threatsToAction = _threats.Count;
            DetectionsCount = (uint)_threats.Count;
            // Converts the elapsed milliseconds into an hours, minutes and seconds string.
            ScanTime = UiUtils.FromMillisecondsToHMSFormatStr(scanDetails.ElapsedScanTimeMs);
            ItemsScanned = scanDetails.NumObjectsScanned;
            ScanType = _scanService.GetScanType();
        }

        private void ExecuteViewThreatsCommand(string threatName)
        {
            // Opens a blog link built from the threat name.
            _osFacilities.OpenUrl(new Uri(UrlUtils.GetThreatsBlogLink(threatName)));
        }
    }
}
