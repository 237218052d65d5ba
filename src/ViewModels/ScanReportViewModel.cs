/*
 * Shows one stored scan report in a modal and lets the user copy it, save it or close it. On
 * navigation it takes a file path from the parameters and loads that report through the history
 * service. UpdateSummary then fills the counts and the threat rows, and UpdateAdvanced fills the
 * scan and system details. The copy and save commands both turn the same loaded entry into text
 * with ReportUtils.GenerateReport, so they rely on navigation having finished first. Closing
 * publishes an event for the modal host, and a threat name can be opened as a web page.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using PelvaZo.Core.Interfaces;
using PelvaZo.Events;
using PelvaZo.Interfaces;
using PelvaZo.Models;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Interfaces;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace PelvaZo.ViewModels;

public class ScanReportViewModel : BindableBase, IAsyncNavigationAware, IRegionMemberLifetime
{
    private readonly IEventAggregator _eventAggregator;
    private readonly IHistoryService _historyService;
    private readonly IFileDialogService _fileDialogService;
    private readonly IOSFacilities _osFacilities;
    private readonly IDetectionReportSaver _detectionReportSaver;
    private readonly ILogger _logger;
    /// <summary>
    /// Set during navigation to the "rootTelemetry" parameter with ".ScanReport" appended, so a
    /// value of "X" becomes "X.ScanReport".
    /// </summary>
    private string _rootTelemetry;
    /// <summary>
    /// The loaded report. It stays null until OnNavigatedToAsync finishes, and the copy and save
    /// commands read it.
    /// </summary>
    private HistoryReport<ReportDetails> _reportEntry;

    private DelegateCommand _closeCommand;
    private DelegateCommand _clipboardCommand;
    private DelegateCommand _saveToTxtCommand;
    private DelegateCommand<string> _viewThreatsCommand;

    /// <summary>
    /// UpdateSummary fills this list. It only appends rows and never clears them, so calling it
    /// twice on one instance would list each threat twice.
    /// </summary>
    private ObservableCollection<ReportThreatsDataModel> _reportThreats = new();

    //Summary info
    private int _itemsDetected;
    private int _itemsQuarantined;
    private int _itemsIgnored;
    private int _threats;
    private int _pums;
    private int _pups;
    private DateTime _date;

    //Advanced info
    private string _logFile;
    private string _programVersion;
    private string _packageVersion;
    private string _componentVersion;
    private string _licenseType;
    private string _os;
    private string _cpu;
    private string _systemFileType;
    private string _user;
    private string _scanType;
    private string _scanState;
    private string _scanInitiatedBy;
    private string _scanTime;
    private int _itemsScanned;
    private int _processes;
    private int _modules;
    private int _regKeys;
    private int _regValues;
    private int _regData;
    private int _files;
    private int _folders;
    private int _physicalSectors;
    private string _memory;
    private string _startup;
    private string _fileSystem;
    private string _archives;
    private string _rootkits;
    private string _heuristics;
    private string _pupsOption;
    private string _pumsOption;

    public ScanReportViewModel(
        IEventAggregator eventAggregator,
        IHistoryService historyService,
        IFileDialogService fileDialogService,
        IOSFacilities osFacilities,
        IDetectionReportSaver detectionReportSaver,
        ILoggerFactory loggerFactory)
    {
        _eventAggregator = eventAggregator;
        _historyService = historyService;
        _fileDialogService = fileDialogService;

        _osFacilities = osFacilities;
        _detectionReportSaver = detectionReportSaver;
        _logger = loggerFactory.CreateLogger<ScanReportViewModel>();
    }

    /// <summary>
    /// Returning false lets the region drop this view model when it is left, so each report opens
    /// in a fresh instance with an empty threat list.
    /// </summary>
    public bool KeepAlive => false;

    #region Summary properties

    public ObservableCollection<ReportThreatsDataModel> ReportThreats
    {
        get => _reportThreats;
        set => SetProperty(ref _reportThreats, value);
    }

    public int ItemsDetected
    {
        get => _itemsDetected;
        set => SetProperty(ref _itemsDetected, value);
    }

    public int ItemsQuarantined
    {
        get => _itemsQuarantined;
        set => SetProperty(ref _itemsQuarantined, value);
    }

    public int ItemsIgnored
    {
        get => _itemsIgnored;
        set => SetProperty(ref _itemsIgnored, value);
    }

    public int Threats
    {
        get => _threats;
        set => SetProperty(ref _threats, value);
    }

    /// <summary>
    /// Counts every threat whose name starts with "PUP.", plus its linked traces; see
    /// UpdateSummary.
    /// </summary>
    public int PUPs
    {
        get => _pups;
        set => SetProperty(ref _pups, value);
    }

    public int PUMs
    {
        get => _pums;
        set => SetProperty(ref _pums, value);
    }

    public DateTime Date
    {
        get => _date;
        set => SetProperty(ref _date, value);
    }

    #endregion

    #region Advanced Properties
    public string LogFile
    {
        get => _logFile;
        set => SetProperty(ref _logFile, value);
    }

    public string ProgramVersion
    {
        get => _programVersion;
        set => SetProperty(ref _programVersion, value);
    }

    public string PackageVersion
    {
        get => _packageVersion;
        set => SetProperty(ref _packageVersion, value);
    }

    public string ComponentVersion
    {
        get => _componentVersion;
        set => SetProperty(ref _componentVersion, value);
    }

    public string LicenseType
    {
        get => _licenseType;
        set => SetProperty(ref _licenseType, value);
    }

    public string OperatingSystem
    {
        get => _os;
        set => SetProperty(ref _os, value);
    }

    public string Cpu
    {
        get => _cpu;
        set => SetProperty(ref _cpu, value);
    }

    public string SystemFileType
    {
        get => _systemFileType;
        set => SetProperty(ref _systemFileType, value);
    }

    public string User
    {
        get => _user;
        set => SetProperty(ref _user, value);
    }

    public string ScanType
    {
        get => _scanType;
        set => SetProperty(ref _scanType, value);
    }

    public string ScanState
    {
        get => _scanState;
        set => SetProperty(ref _scanState, value);
    }

    public string ScanInitiatedBy
    {
        get => _scanInitiatedBy;
        set => SetProperty(ref _scanInitiatedBy, value);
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

    public int Processes
    {
        get => _processes;
        set => SetProperty(ref _processes, value);
    }

    public int Modules
    {
        get => _modules;
        set => SetProperty(ref _modules, value);
    }

    public int RegKeys
    {
        get => _regKeys;
        set => SetProperty(ref _regKeys, value);
    }

    public int RegValues
    {
        get => _regValues;
        set => SetProperty(ref _regValues, value);
    }

    public int RegData
    {
        get => _regData;
        set => SetProperty(ref _regData, value);
    }

    public int Files
    {
        get => _files;
        set => SetProperty(ref _files, value);
    }

    public int Folders
    {
        get => _folders;
        set => SetProperty(ref _folders, value);
    }

    public int PhysicalSector
    {
        get => _physicalSectors;
        set => SetProperty(ref _physicalSectors, value);
    }

    public string Memory
    {
        get => _memory;
        set => SetProperty(ref _memory, value);
    }

    public string Startup
    {
        get => _startup;
        set => SetProperty(ref _startup, value);
    }

    public string FileSystem
    {
        get => _fileSystem;
        set => SetProperty(ref _fileSystem, value);
    }

    public string Archives
    {
        get => _archives;
        set => SetProperty(ref _archives, value);
    }

    public string Rootkits
    {
        get => _rootkits;
        set => SetProperty(ref _rootkits, value);
    }

    public string Heuristics
    {
        get => _heuristics;
        set => SetProperty(ref _heuristics, value);
    }

    public string PupsOption
    {
        get => _pupsOption;
        set => SetProperty(ref _pupsOption, value);
    }

    public string PumsOption
    {
        get => _pumsOption;
        set => SetProperty(ref _pumsOption, value);
    }

    #endregion

    #region Commands

    /// <summary>
    /// Each command is created on first access and then reused, because ??= assigns the field only
    /// while it is null.
    /// </summary>
    public DelegateCommand CloseCommand =>
        _closeCommand ??= new DelegateCommand(CloseClicked);

    public DelegateCommand CopyToClipboardCommand =>
        _clipboardCommand ??= new DelegateCommand(OnCopyToClipboard);

    public DelegateCommand SaveToTxtCommand =>
        _saveToTxtCommand ??= new DelegateCommand(OnSaveToTxtCommand);

    public DelegateCommand<string> ViewThreatsCommand =>
        _viewThreatsCommand ??= new DelegateCommand<string>(ExecuteViewThreatsCommand);

    #endregion

    #region Navigation

    /// <summary>
    /// Loads the report named by the "filePath" parameter and fills the view from its
    /// ReportContent. It assumes the history service returns a report, since ReportContent is read
    /// without a null check.
    /// </summary>
    public async Task OnNavigatedToAsync(NavigationContext navigationContext)
    {
        var navigationParameters = navigationContext.Parameters;

        var filePath = navigationParameters.GetValue<string>("filePath");
        _rootTelemetry = navigationParameters.GetValue<string>("rootTelemetry") + ".ScanReport";

        _reportEntry = await _historyService.GetReportDetailsAsync(filePath);
        UpdateUi(_reportEntry.ReportContent);
    }

    /// <summary>
    /// The view keeps nothing that needs releasing, so leaving it completes at once.
    /// </summary>
    public Task OnNavigatedFromAsync(NavigationContext navigationContext)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returning true means any navigation to this view reuses an existing instance instead of
    /// creating a new one.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext) => true;

    #endregion

    #region Save to TXT
    /// <summary>
    /// Asks for a target file and then writes the same text that the clipboard command produces.
    /// The report type and the detection time are passed to the dialog.
    /// </summary>
    private void OnSaveToTxtCommand()
    {
        var dialogResult =
            _detectionReportSaver.ShowSaveDialog(_reportEntry.Type, _reportEntry.ReportContent.DetectionDateTime);
        // If the dialog is cancelled or returns anything other than OK, nothing is written.
        if (dialogResult.DialogResult != DialogResult.OK)
        {
            return;
        }

        _fileDialogService.SaveFileAsync(dialogResult.FileName, ReportUtils.GenerateReport(_reportEntry));
    }

    #endregion

    #region Copy to clipboard
    private void OnCopyToClipboard()
    {
        // WinForms Clipboard.SetText needs an STA thread and throws on a null or empty string.
        Clipboard.SetText(ReportUtils.GenerateReport(_reportEntry));
    }

    #endregion

    private void CloseClicked()
    {
        // Publishing the event lets whatever hosts the secondary modal close it. This view model
        // does not close itself.
        _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
    }

    /// <summary>
    /// ScanState comes from the summary step and every other scan detail comes from the advanced
    /// step, so the two steps together fill the whole view.
    /// </summary>
    private void UpdateUi(ReportDetails reportContent)
    {
        UpdateSummary(reportContent);
        UpdateAdvanced(reportContent);
    }

    /// <summary>
    /// Sorts each threat into PUP, PUM or other threats by its name prefix, and adds one row for
    /// it. A threat counts once for itself plus once for each linked trace. For example, "PUP.X"
    /// with two linked traces adds 3 to PUPs.
    /// </summary>
    private void UpdateSummary(ReportDetails reportContent)
    {
        var threats = 0;
        var pums = 0;
        var pups = 0;
        // Add threats information
        foreach (var threat in reportContent.Threats)
        {
            // StartsWith(string) is case-sensitive, so a name such as "pup.x" does not match and
            // is counted as a threat.
            if (threat.ThreatName.StartsWith("PUP."))
            {
                pups += 1 + threat.LinkedTraces.Length;
            }
            else if (threat.ThreatName.StartsWith("PUM."))
            {
                pums += 1 + threat.LinkedTraces.Length;
            }
            else
            {
                threats += 1 + threat.LinkedTraces.Length;
            }

            // Each row shows only the main trace. A threat with linked traces therefore gives one
            // row but adds more than one to the counts.
            _reportThreats.Add(new ReportThreatsDataModel(
                threat.ThreatName,
                ReportUtils.ConvertDetectionItemType(threat.MainTrace.ObjectType),
                threat.MainTrace.ObjectPath,
                ReportUtils.ConvertQuarantineResult(threat.MainTrace.ActionTaken)));
        }

        Threats = threats;
        PUMs = pums;
        PUPs = pups;
        // These totals come straight from the report's own counters, not from the per-category
        // sums above, so they need not match Threats + PUMs + PUPs.
        ItemsDetected = reportContent.Detections;
        ItemsIgnored = reportContent.DetectionsIgnored;
        ItemsQuarantined = reportContent.ObjectsQuarantined;
        Date = reportContent.DetectionLocalDateTime;
        ScanState = ReportUtils.ConvertScanResult(reportContent.SourceDetails.ScanResult);
        // This reassigns the same instance, so SetProperty sees no change and raises nothing. The
        // grid has already updated through the Add calls on the collection.
        ReportThreats = _reportThreats;
    }

    private void UpdateAdvanced(ReportDetails report)
    {
        // The log file name is the report Id plus ".json", so an Id of "abc" gives "abc.json".
        LogFile = $"{report.Id}.json";
        ProgramVersion = report.ApplicationVersion;
        PackageVersion = report.DbSDKUpdatePackageVersion;
        ComponentVersion = report.ComponentsUpdatePackageVersion;
        LicenseType = ReportUtils.ConvertLicense(report.LicenseState);
        OperatingSystem = report.Os;
        Cpu = report.Cpu;
        // This takes the report's file system name. The FileSystem property below is a different
        // value: whether the file system scan option was enabled.
        SystemFileType = report.FileSystem;
        User = report.LoggedOnUserName;

        var sourceDetails = report.SourceDetails;
        ScanType = ReportUtils.ConvertScanOptionType(sourceDetails.ScanOptions.ScanType);
        ScanInitiatedBy = ReportUtils.ConvertClientType(report.ClientType);
        // The scan time is formatted from seconds as a TimeSpan: 3725 seconds gives "01:02:05",
        // and 86405 seconds gives "1.00:00:05".
        ScanTime = TimeSpan.FromSeconds(sourceDetails.ScanDurationSecs).ToString();
        ItemsScanned = sourceDetails.ObjectsScanned;
        Processes = report.ProcessesDetected;
        Modules = report.ModulesDetected;
        Files = report.FilesDetected;
        PhysicalSector = report.PhysicalSectors;
        RegData = report.RegistryDataDetected;
        RegKeys = report.RegistryKeysDetected;
        RegValues = report.RegistryValuesDetected;
        Folders = report.FoldersDetected;

        var scanOptions = sourceDetails.ScanOptions;
        // Each boolean scan option is shown as enabled or disabled text produced by
        // ReportUtils.BoolToEnabledDisabled.
        Memory = ReportUtils.BoolToEnabledDisabled(scanOptions.ScanMemoryObjects);
        Startup = ReportUtils.BoolToEnabledDisabled(scanOptions.ScanStartupAndRegistry);
        Rootkits = ReportUtils.BoolToEnabledDisabled(scanOptions.ScanRookits);
        Archives = ReportUtils.BoolToEnabledDisabled(scanOptions.ScanArchives);
        Heuristics = ReportUtils.BoolToEnabledDisabled(scanOptions.UseHeuristics);
        FileSystem = ReportUtils.BoolToEnabledDisabled(scanOptions.ScanFileSystem);
        // PUM and PUP handling use the same converter, so the two options are shown with matching
        // labels.
        PumsOption = ReportUtils.PumPupScanOptionConverter(scanOptions.PumHandling);
        PupsOption = ReportUtils.PumPupScanOptionConverter(scanOptions.PupHandling);
    }

    private void ExecuteViewThreatsCommand(string threatName)
    {
        // The link is built from the threat name and then wrapped in a Uri. The Uri constructor
        // throws UriFormatException if the link is not a valid absolute URI.
        _osFacilities.OpenUrl(new Uri(UrlUtils.GetThreatsBlogLink(threatName)));
    }
}
