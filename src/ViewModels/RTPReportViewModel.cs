/*
 * Loads one protection history report when navigated to and exposes its fields as bindable
 * properties for a report view. OnNavigatedToAsync reads the file path from the navigation
 * parameters, fetches the report through the history service, maps its log type to a ReportType
 * and then fills the summary and advanced properties through UpdateUi. The close command publishes
 * CloseSecondaryModalEvent. The copy and save commands both render text with
 * ReportUtils.GenerateReport from the stored report entry, so they depend on navigation having
 * completed first.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using PelvaZo.Core.Enums;
using PelvaZo.Events;
using PelvaZo.Interfaces;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Interfaces;

using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

using WinForms = System.Windows.Forms;

namespace PelvaZo.ViewModels
{
    public class RTPReportViewModel : BindableBase, IAsyncNavigationAware, INavigationAware, IRegionMemberLifetime
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IHistoryService _historyService;
        private readonly IFileDialogService _fileDialogService;
        private readonly IDetectionReportSaver _detectionReportSaver;

        private string _title;

        /// <summary>
        /// Set during navigation and read by both UpdateSummary and UpdateAdvanced to pick which
        /// fields and headers to fill. It can differ from the raw log type, because website blocks
        /// of the brute-force kind are reclassified.
        /// </summary>
        private ProtectionControllerType _reportType;

        /// <summary>
        /// Built from the "rootTelemetry" navigation parameter with ".RTPReport" appended; for
        /// example "Dashboard" becomes "Dashboard.RTPReport".
        /// </summary>
        private string _rootTelemetry;

        /// <summary>
        /// Holds the fetched report for the lifetime of the view model. The copy and save commands
        /// read it, so they rely on OnNavigatedToAsync having stored it.
        /// </summary>
        private HistoryReport<ReportDetails> _reportEntry;

        private DelegateCommand _closeCommand;
        private DelegateCommand _clipboardCommand;
        private DelegateCommand _saveToTxtCommand;

        #region properties setup

        public RTPReportViewModel(
            IEventAggregator eventAggregator,
            IHistoryService historyService,
            IFileDialogService fileDialogService,
            IDetectionReportSaver detectionReportSaver)
        {
            _eventAggregator = eventAggregator;
            _historyService = historyService;
            _fileDialogService = fileDialogService;
            _detectionReportSaver = detectionReportSaver;
        }

        /// <summary>
        /// Returning false lets Prism drop this view model from the region on navigation away, so
        /// each opened report starts from fresh properties. This matters because UpdateSummary only
        /// overwrites the fields that belong to the current report type.
        /// </summary>
        public bool KeepAlive => false;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public ProtectionControllerType ReportType
        {
            get => _reportType;
            set => SetProperty(ref _reportType, value);
        }

        private string _threat;
        public string Threat
        {
            get => _threat;
            set => SetProperty(ref _threat, value);
        }

        private DateTime _date;
        public DateTime Date
        {
            get => _date;
            set => SetProperty(ref _date, value);
        }

        private string _location;
        public string Location
        {
            get => _location;
            set => SetProperty(ref _location, value);
        }

        private string _action;
        public string Action
        {
            get => _action;
            set => SetProperty(ref _action, value);
        }

        private string _application;
        public string Application
        {
            get => _application;
            set => SetProperty(ref _application, value);
        }

        private string _layer;
        public string Layer
        {
            get => _layer;
            set => SetProperty(ref _layer, value);
        }

        private string _technique;
        public string Technique
        {
            get => _technique;
            set => SetProperty(ref _technique, value);
        }

        private string _type;
        public string Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        private string _domain;
        public string Domain
        {
            get => _domain;
            set => SetProperty(ref _domain, value);
        }

        private string _ip;
        public string Ip
        {
            get => _ip;
            set => SetProperty(ref _ip, value);
        }

        private string _port;
        public string Port
        {
            get => _port;
            set => SetProperty(ref _port, value);
        }

        private string _category;
        public string Category
        {
            get => _category;
            set => SetProperty(ref _category, value);
        }

        private string _file;
        public string File
        {
            get => _file;
            set => SetProperty(ref _file, value);
        }

        private int _id;
        public int ID
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        // Advanced Info
        private string _logFile;
        public string LogFile
        {
            get => _logFile;
            set => SetProperty(ref _logFile, value);
        }

        private string _programVersion;
        public string ProgramVersion
        {
            get => _programVersion;
            set => SetProperty(ref _programVersion, value);
        }

        private string _packageVersion;
        public string PackageVersion
        {
            get => _packageVersion;
            set => SetProperty(ref _packageVersion, value);
        }

        private string _componentVersion;
        public string ComponentVersion
        {
            get => _componentVersion;
            set => SetProperty(ref _componentVersion, value);
        }

        private string _licenseType;
        public string LicenseType
        {
            get => _licenseType;
            set => SetProperty(ref _licenseType, value);
        }

        private string _os;
        public string OperatingSystem
        {
            get => _os;
            set => SetProperty(ref _os, value);
        }

        private string _cpu;
        public string Cpu
        {
            get => _cpu;
            set => SetProperty(ref _cpu, value);
        }

        private string _systemFileType;
        public string SystemFileType
        {
            get => _systemFileType;
            set => SetProperty(ref _systemFileType, value);
        }

        private string _user;
        public string User
        {
            get => _user;
            set => SetProperty(ref _user, value);
        }

        // Details
        private string _detailsHeader;
        public string DetailsHeader
        {
            get => _detailsHeader;
            set => SetProperty(ref _detailsHeader, value);
        }
        #endregion

        /// <summary>
        /// Each command is created on first access and cached in its field, so bindings always
        /// receive the same instance.
        /// </summary>
        public DelegateCommand CloseCommand => _closeCommand ?? (_closeCommand = new DelegateCommand(CloseClicked));

        public DelegateCommand CopyToClipboardCommand => _clipboardCommand ?? (_clipboardCommand = new DelegateCommand(OnCopyToClipboard));

        public DelegateCommand SaveToTxtCommand => _saveToTxtCommand ?? (_saveToTxtCommand = new DelegateCommand(OnSaveToTxtCommand));

        #region INavigationAware

        public async Task OnNavigatedToAsync(NavigationContext navigationContext)
        {
            var navigationParameters = navigationContext.Parameters;
            // Path of the stored report, passed straight to the history service to load its
            // details.
            var filePath = navigationParameters.GetValue<string>("filePath");
            _rootTelemetry = $"{navigationParameters.GetValue<string>("rootTelemetry")}.RTPReport";

            // Every property update below waits on this call, so the view shows default values
            // until the report has been loaded.
            _reportEntry = await _historyService.GetReportDetailsAsync(filePath);
            // Translates the interop log type into the view's report type. Any log type not listed
            // here falls back to Malware.
            ReportType = _reportEntry.Type switch
            {
                Draberia.Protection.Interop._CCHistoryLogType.CC_HISTORY_EXPLOIT_LOG => ProtectionControllerType.Exploit,
                Draberia.Protection.Interop._CCHistoryLogType.CC_HISTORY_MWAC_LOG => ProtectionControllerType.MWAC,
                Draberia.Protection.Interop._CCHistoryLogType.CC_HISTORY_RANSOMWARE_LOG => ProtectionControllerType.Ransomware,
                Draberia.Protection.Interop._CCHistoryLogType.CC_HISTORY_MALWARE_LOG => ProtectionControllerType.Malware,
                _ => ProtectionControllerType.Malware
            };
            // Only the first threat of the report is examined when deciding whether to reclassify
            // it.
            var threat = _reportEntry.ReportContent.Threats.FirstOrDefault();

            // An MWAC report whose first threat has the brute-force block type becomes BruteForce.
            // This changes the title, the fields filled and the details header, so it must happen
            // before UpdateUi runs.
            if (threat != null && ReportType == ProtectionControllerType.MWAC)
            {
                if (threat.MainTrace.WebsiteData.BlockType == PelvaZo.Enums.Enums.OBDERIOThreatCategory.MalTypeBruteForce)
                {
                    ReportType = ProtectionControllerType.BruteForce;
                }
            }

            UpdateUi(_reportEntry.ReportContent);
        }

        /// <summary>
        /// No state needs tearing down; KeepAlive already discards the view model.
        /// </summary>
        public Task OnNavigatedFromAsync(NavigationContext navigationContext) => Task.CompletedTask;
        #endregion

        /// <returns>Whether or not this view model is able to handle a specific navigation request.</returns>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        private void OnSaveToTxtCommand()
        {
            // The dialog is seeded with the raw log type and the stored DetectionDateTime, not
            // with ReportType or the local date shown in the view.
            var dialogResult = _detectionReportSaver.ShowSaveDialog(_reportEntry.Type, _reportEntry.ReportContent.DetectionDateTime);

            // Only an OK result writes a file; cancelling does nothing. The report text is
            // regenerated from the entry on each save.
            if (dialogResult.DialogResult == WinForms.DialogResult.OK)
            {
                _fileDialogService.SaveFileAsync(dialogResult.FileName, ReportUtils.GenerateReport(_reportEntry));
            }
        }

        private void OnCopyToClipboard()
        {
            // Copies the same generated text that the save command writes to a file.
            WinForms.Clipboard.SetText(ReportUtils.GenerateReport(_reportEntry));
        }

        private void CloseClicked()
        {
            // Closing happens in whatever handles CloseSecondaryModalEvent; this view model only
            // raises it.
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }

        #region helper methods
        /// <summary>
        /// Summary runs before advanced, and both branch on ReportType, which OnNavigatedToAsync
        /// sets beforehand.
        /// </summary>
        private void UpdateUi(ReportDetails reportContent)
        {
            UpdateSummary(reportContent);
            UpdateAdvanced(reportContent);
        }

        /// <summary>
        /// Only the first threat of the report is shown. Each case sets just the fields of its
        /// type; the rest keep whatever value they already held. A report without threats fills
        /// only its date here.
        /// </summary>
        private void UpdateSummary(ReportDetails report)
        {
            var currentThreat = report.Threats.FirstOrDefault();
            // Uses the local detection time, which is set even when the report has no threats.
            Date = report.DetectionLocalDateTime;
            if (currentThreat == null)
            {
                return;
            }
            Threat = currentThreat.ThreatName;
            Action = currentThreat.MainTrace.ActionTaken;

            switch (ReportType)
            {
                case ProtectionControllerType.Exploit:
                    Title = $"{TranslationService.GetValue("Report")}: {TranslationService.GetValue("ExploitBlocked")}";
                    // Falls back to the exploit's blocked file name when ObjectPath is null or
                    // empty.
                    Location = string.IsNullOrEmpty(currentThreat.MainTrace.ObjectPath)
                        ? currentThreat.MainTrace.ExploitData.BlockedFileName
                        : currentThreat.MainTrace.ObjectPath;
                    // This is an exact, case-sensitive string comparison. A quarantined exploit
                    // leaves Application, Layer and Technique at whatever values they already
                    // held.
                    if (Action != "quarantined")
                    {
                        Application = currentThreat.MainTrace.ExploitData.AppDisplayName;
                        Layer = currentThreat.MainTrace.ExploitData.LayerText;
                        Technique = currentThreat.MainTrace.ExploitData.ProtectionTechnique;
                    }
                    break;

                case ProtectionControllerType.Ransomware:
                    Title = $"{TranslationService.GetValue("Report")}: {TranslationService.GetValue("RansomwareBlocked")}";
                    Location = currentThreat.MainTrace.ObjectPath;
                    Type = currentThreat.MainTrace.ObjectType;
                    break;

                case ProtectionControllerType.MWAC:
                    Title = $"{TranslationService.GetValue("Report")}: {TranslationService.GetValue("BlockedWebsite")}";
                    Domain = string.IsNullOrEmpty(currentThreat.MainTrace.WebsiteData.Url)
                        ? currentThreat.MainTrace.WebsiteData.Ip
                        : currentThreat.MainTrace.WebsiteData.Url;
                    File = currentThreat.MainTrace.ObjectPath;
                    // Category shows the enum member name as text, untranslated.
                    Category = currentThreat.MainTrace.WebsiteData.BlockType.ToString();
                    Port = currentThreat.MainTrace.WebsiteData.Port.ToString();
                    Ip = currentThreat.MainTrace.WebsiteData.Ip;
                    Type = currentThreat.MainTrace.WebsiteData.IsInbound ? TranslationService.GetValue("InboundConnection") : TranslationService.GetValue("OutboundConnection");
                    break;

                // Fills the same fields as MWAC apart from Domain, under a different title.
                case ProtectionControllerType.BruteForce:
                    Title = $"{TranslationService.GetValue("Report")}: {TranslationService.GetValue("RdpBlocked")}";
                    File = currentThreat.MainTrace.ObjectPath;
                    Category = currentThreat.MainTrace.WebsiteData.BlockType.ToString();
                    Port = currentThreat.MainTrace.WebsiteData.Port.ToString();
                    Ip = currentThreat.MainTrace.WebsiteData.Ip;
                    Type = currentThreat.MainTrace.WebsiteData.IsInbound ? TranslationService.GetValue("InboundConnection") : TranslationService.GetValue("OutboundConnection");
                    break;

                case ProtectionControllerType.Malware:
                    Title = $"{TranslationService.GetValue("Report")}: {TranslationService.GetValue("MalwareBlocked")}";
                    Location = currentThreat.MainTrace.ObjectPath;
                    // ID is filled only for malware reports.
                    ID = currentThreat.ThreatID;
                    Type = currentThreat.MainTrace.ObjectType;
                    break;
            }
        }

        private void UpdateAdvanced(ReportDetails report)
        {
            // The log file name comes from the report Id; for example, Id 42 gives "42.json".
            LogFile = $"{report.Id}.json";
            ProgramVersion = report.ApplicationVersion;
            PackageVersion = report.DbSDKUpdatePackageVersion;
            ComponentVersion = report.ComponentsUpdatePackageVersion;
            // The license state is turned into display text by ReportUtils.
            LicenseType = ReportUtils.ConvertLicense(report.LicenseState);
            OperatingSystem = report.Os;
            Cpu = report.Cpu;
            SystemFileType = report.FileSystem;
            User = report.LoggedOnUserName;

            // Each ReportType that OnNavigatedToAsync can produce has a case here, so the header
            // is set for every loaded report.
            switch (ReportType)
            {
                case ProtectionControllerType.Exploit:
                    DetailsHeader = $"{TranslationService.GetValue("Exploit")} {TranslationService.GetValue("details")}";
                    break;

                case ProtectionControllerType.Ransomware:
                    DetailsHeader = $"{TranslationService.GetValue("Ransomware")} {TranslationService.GetValue("details")}";
                    break;

                case ProtectionControllerType.MWAC:
                    DetailsHeader = $"{TranslationService.GetValue("BlockedWebsite")} {TranslationService.GetValue("details")}";
                    break;

                case ProtectionControllerType.BruteForce:
                    DetailsHeader = $"{TranslationService.GetValue("BruteForceAttack")} {TranslationService.GetValue("details")}";
                    break;

                case ProtectionControllerType.Malware:
                    DetailsHeader = $"{TranslationService.GetValue("Malware")} {TranslationService.GetValue("details")}";
                    break;
            }
        }
        #endregion helper methods
    }
}
