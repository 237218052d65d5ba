/*
 * Keeps a list of detection scan reports taken from the history service and handles viewing,
 * saving and deleting them. On navigation to the page it subscribes to the service's add and
 * remove events, then streams the existing summaries through the same AddReport path. Leaving the
 * page unsubscribes. The visible collection and a set of report paths change only inside Send
 * calls on the captured synchronization context. The set stops a path from being listed twice.
 * Deleting one report only asks the service to delete it, and the row goes away when the removal
 * event arrives. Delete-all clears the list itself.
 */
using Draberia.Protection.Interop;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Interfaces;
using PelvaZo.Models;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels;

public class ScanReportsViewModel : BindableBase, IAsyncNavigationAware
{
    private readonly IEventAggregator _eventAggregator;
    private readonly IHistoryService _historyService;
    private readonly IDialogService _dialogService;
    private readonly IFileDialogService _fileDialogService;
    private readonly IPoliciesService _policiesService;
    private readonly IAmplitudeService _amplitudeService;
    private readonly IDetectionReportSaver _detectionReportSaver;
    private bool _hideReports;
    private DelegateCommand<object> _deleteCommand;
    private DelegateCommand<object> _saveCommand;
    private DelegateCommand<object> _viewReportCommand;
    private DelegateCommand _deleteAllCommand;
    /// <summary>
    /// Captured when the view model is constructed, and every list change is sent here; on a thread
    /// with no context this is null and each Send call throws.
    /// </summary>
    private readonly SynchronizationContext _uiContext = SynchronizationContext.Current;
    private readonly ObservableCollection<ScanReportDataModel> _scanReports = new();
    /// <summary>
    /// Paths of the reports currently in _scanReports, checked before adding or removing so that a
    /// report that arrives twice gets only one row.
    /// </summary>
    private readonly HashSet<string> _displayedReports = new();
    /// <summary>
    /// Passed as the "rootTelemetry" navigation parameter when a report is opened.
    /// </summary>
    private readonly string _rootTelemetry = "ScanReportPage";

    public ScanReportsViewModel(IEventAggregator eventAggregator, IHistoryService historyService, IDialogService dialogService,
        IFileDialogService fileDialogService, IPoliciesService policiesService, IAmplitudeService amplitudeService, IDetectionReportSaver detectionReportSaver)
    {
        _eventAggregator = eventAggregator;
        _historyService = historyService;
        _dialogService = dialogService;
        _fileDialogService = fileDialogService;
        _policiesService = policiesService;
        _amplitudeService = amplitudeService;
        _detectionReportSaver = detectionReportSaver;
    }

    public bool KeepAlive => false;

    public IPoliciesService PoliciesService => _policiesService;

    public ObservableCollection<ScanReportDataModel> ScanReports => _scanReports;

    public bool HideReports
    {
        get => _hideReports;
        set => SetProperty(ref _hideReports, value);
    }

    public DelegateCommand<object> DeleteCommand => _deleteCommand ??= new DelegateCommand<object>(OnDeleteCommand);

    public DelegateCommand<object> SaveCommand => _saveCommand ??= new DelegateCommand<object>(OnSaveCommand);

    public DelegateCommand<object> ViewReportCommand => _viewReportCommand ??= new DelegateCommand<object>(OnViewReport);

    public DelegateCommand DeleteAllCommand => _deleteAllCommand ??= new DelegateCommand(OnDeleteAllCommand);

    /// <summary>
    /// The handlers are attached before the stream is read, so a report added during loading still
    /// arrives; if it also appears in the stream, the path set drops the second copy.
    /// </summary>
    public async Task OnNavigatedToAsync(NavigationContext navigationContext)
    {
        _amplitudeService.AddEvent("Show ScanReports");
        _historyService.ReportAdded += AddReport;
        _historyService.ReportRemoved += OnReportRemoved;

        await foreach (var entry in _historyService.GetReportSummariesAsync())
        {
            AddReport(entry);
        }
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    /// <summary>
    /// Detaching both handlers stops the service from calling back into this instance after the
    /// page is left.
    /// </summary>
    public Task OnNavigatedFromAsync(NavigationContext navigationContext)
    {
        _amplitudeService.AddEvent("Close ScanReports");
        _historyService.ReportAdded -= AddReport;
        _historyService.ReportRemoved -= OnReportRemoved;
        return Task.CompletedTask;
    }

    private void OnDeleteAllCommand()
    {
        var dialogParams = new DialogParameters
        {
            { "header", TranslationService.GetValue("DeleteAllReportsDialogTitle") },
            { "body", TranslationService.GetValue("DeleteAllReportsDialogBody") },
            { "title", TranslationService.GetValue("DeleteAllReportsDialogTitle") },
            { "buttonTextPrimary", TranslationService.GetValue("Delete") },
            { "buttonTextSecondary", TranslationService.GetValue("Cancel") },
            { "buttonResultPrimary", ButtonResult.Yes },
            { "buttonResultSecondary", ButtonResult.No },
            { "height", 216 },
            { "width", 456 },
            { "automationID", "dialogDeleteAllReports" },
        };
        // The callback runs once the dialog closes; nothing is deleted unless the primary Delete
        // button was chosen.
        _dialogService.ShowDialog("SimpleDialog", dialogParams, (r) =>
        {
            if (r.Result == ButtonResult.Yes)
            {
                // The copy holds only the displayed paths, so only detection reports are deleted,
                // and it is taken before the set is cleared below.
                var reportsCopy = _displayedReports.ToList();
                // Send waits until the clear has run, so removal events raised by the deletes that
                // follow find the set empty and change nothing.
                _uiContext.Send(x =>
                {
                    _scanReports.Clear();
                    _displayedReports.Clear();
                }, null);
                foreach (var reportPath in reportsCopy)
                {
                    _historyService.DeleteReport(reportPath);
                }
            }
        });
    }

    private void OnViewReport(object parameter)
    {
        // A null parameter ends the method here, while an object of another type makes the cast
        // throw.
        var data = (ScanReportDataModel)parameter;
        if (data == null)
        {
            return;
        }

        var navParams = new NavigationParameters
        {
            { "title", TranslationService.GetValue("ScanReport") },
            { "filePath", data.ReportPath },
            { "rootTelemetry", _rootTelemetry },
        };

        // The secondary modal gets the report's path and opens the detailed report on its own.
        _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(SecondaryModalType.ScanReport, navParams);
    }

    private void OnSaveCommand(object parameter)
    {
        var report = (ScanReportDataModel)parameter;
        if (report != null)
        {
            var dialogResult = _detectionReportSaver.ShowSaveDialog(report.ScanType, report.Date);
            // On Cancel nothing is loaded and no file is written.
            if (dialogResult.DialogResult == DialogResult.OK)
            {
                // The continuation reads task.Result only after the details task has finished, so
                // it does not block.
                _historyService.GetReportDetailsAsync(report.ReportPath).ContinueWith(task =>
                {
                    SaveReportToFile(dialogResult.FileName, task.Result);
                });
            }
        }
    }

    private void SaveReportToFile(string filePath, HistoryReport<ReportDetails> reportEntry)
    {
        // When the details could not be found, no file is written.
        if (reportEntry is null)
        {
            return;
        }
        _fileDialogService.SaveFileAsync(filePath, ReportUtils.GenerateReport(reportEntry));
    }

    private void OnDeleteCommand(object parameter)
    {
        var dataToDelete = (ScanReportDataModel)parameter;
        if (dataToDelete != null)
        {
            ShowDeletionDialog(dataToDelete);
        }
    }

    /// <summary>
    /// The service is only asked to delete the report; the row leaves the list when the service
    /// raises ReportRemoved and OnReportRemoved handles it.
    /// </summary>
    private void ShowDeletionDialog(ScanReportDataModel dataToDelete)
    {
        var dialogParams = new DialogParameters
        {
            { "header", TranslationService.GetValue("DeleteReportDialogTitle") },
            { "body", TranslationService.GetValue("DeleteReportDialogBody") },
            { "title", TranslationService.GetValue("DeleteReportDialogTitle") },
            { "buttonTextPrimary", TranslationService.GetValue("Delete") },
            { "buttonTextSecondary", TranslationService.GetValue("Cancel") },
            { "buttonResultPrimary", ButtonResult.Yes },
            { "buttonResultSecondary", ButtonResult.No },
            { "height", 216 },
            { "width", 456 },
            { "automationID", "dialogDeleteOneReport" },
        };
        _dialogService.ShowDialog("SimpleDialog", dialogParams, (r) =>
        {
            if (r.Result == ButtonResult.Yes)
            {
                _historyService.DeleteReport(dataToDelete.ReportPath);
            }
        });
    }

    /// <summary>
    /// Handles ReportAdded events and the initial load; null entries and any entry whose type is
    /// not detection are ignored.
    /// </summary>
    private void AddReport(HistoryReport<ReportSummary> reportEntry)
    {
        if (reportEntry is null)
        {
            return;
        }

        if (reportEntry.Type != _CCHistoryLogType.CC_LOGTYPE_DETECTION)
        {
            return;
        }

        // Send runs the check and the insert together on the context's thread, so a path can't be
        // checked and added at the same time from two threads.
        _uiContext.Send(x =>
        {
            if (!_displayedReports.Contains(reportEntry.FilePath))
            {
                var dataModel = new ScanReportDataModel(reportEntry);
                // Only the first row is compared. With dates [10, 8], an entry dated 12 goes to
                // index 0 and one dated 9 is appended, giving [10, 8, 9], so the list is ordered
                // only when reports arrive newest first or each new one is newer. An empty list
                // always appends.
                if (_scanReports.Count > 0 && dataModel.Date > _scanReports.First().Date)
                {
                    _scanReports.Insert(0, new ScanReportDataModel(reportEntry));
                }
                else
                {
                    _scanReports.Add(new ScanReportDataModel(reportEntry));
                }

                // The path is recorded only after the row exists, so the set always matches what
                // is shown.
                _displayedReports.Add(reportEntry.FilePath);
            }
        }, null);
    }

    private void OnReportRemoved(HistoryReport<ReportSummary> report)
    {
        _uiContext.Send(x =>
        {
            // The set check, made on the UI thread like every change of the set, lets events for
            // reports that were never shown, or already removed, pass without touching the
            // collection.
            if (_displayedReports.Contains(report.FilePath))
            {
                // First throws if no row's ReportPath equals the event's FilePath.
                _scanReports.Remove(_scanReports.First(data => data.ReportPath == report.FilePath));
                _displayedReports.Remove(report.FilePath);
            }
        }, null);
    }
}
