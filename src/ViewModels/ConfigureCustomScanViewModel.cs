/*
 * Builds the settings for a custom scan and starts it through the scan service. The settings are a
 * tree of drive roots, toggles for memory, registry and startup, archive and rootkit checks, and
 * handling choices for two detection kinds. The constructor fills TreeModel with one root node per
 * drive, passing each node the Explorer hidden-files setting read from the registry.
 * StartCustomScanCommand is enabled only while a toggle is on or a folder is checked, so each
 * toggle setter and CheckedCommand re-query it. On start, a rootkit check without the system drive
 * root selected shows an error dialog instead. Otherwise SetScanParameters builds fresh
 * parameters, the scan starts, a telemetry event is logged and the modal closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Draberia.Protection.Interop;
using PelvaZo.Core;
using PelvaZo.Core.Interfaces;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Interfaces;
using PelvaZo.Models;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels
{
  public class ConfigureCustomScanViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
  {
    private readonly IEventAggregator _eventAggregator;
    private readonly IOSFacilities _osFacilities;
    private readonly IScannerController _scanController;
    private readonly IDialogService _dialogService;
    private readonly IAmplitudeService _amplitudeService;
    private readonly IScanService _scanService;
    private ScanParameters _scanParameters;
    private DelegateCommand<string> _closeCommand;
    private DelegateCommand _checkedCommand;
    private DelegateCommand<string> _backCommand;
    private DelegateCommand<string> _startCustomScanCommand;
    private bool _scanForRootkits;
    private bool _showHiddenFiles;
    /// <summary>
    /// Prefix for the telemetry Source; StartCustomScan appends "." and the command's automation
    /// id, e.g. an id of "btnStart" gives "dialogConfigureCustomScan.btnStart".
    /// </summary>
    private readonly string _rootTelemetry = "dialogConfigureCustomScan";

    public ConfigureCustomScanViewModel(
      IEventAggregator eventAggregator,
      IOSFacilities osFacilities,
      IScannerController scanController,
      IDialogService dialogService,
      IAmplitudeService amplitudeService,
      IScanService scanService)
    {
      _osFacilities = osFacilities;
      _eventAggregator = eventAggregator;
      _scanController = scanController;
      _dialogService = dialogService;
      _amplitudeService = amplitudeService;
      _scanService = scanService;
      TreeModel = new ObservableCollection<DirectoryModel>();

      // These parameters are replaced by SetScanParameters before every start, so the toggles are
      // applied only at the moment the scan begins.
      _scanParameters = _scanController.CreateScanParameters(_ScanType.SCAN_TYPE_CUSTOM);
      // Drives are read once here, so the tree shows the drives present when this view model is
      // created.
      LoadDirectories();
    }

    public DelegateCommand<string> CloseCommand =>
      _closeCommand ?? (_closeCommand = new DelegateCommand<string>(CloseClicked));

    /// <summary>
    /// Executing it only makes StartCustomScanCommand re-evaluate AreAnyOptionsSelected; checking
    /// folders inside DirectoryModel nodes changes no property on this view model.
    /// </summary>
    public DelegateCommand CheckedCommand =>
      _checkedCommand ?? (_checkedCommand = new DelegateCommand(StartCustomScanCommand.RaiseCanExecuteChanged));

    public DelegateCommand<string> BackCommand =>
      _backCommand ?? (_backCommand = new DelegateCommand<string>(OnBackCommand));

    /// <summary>
    /// ObservesCanExecute listens for PropertyChanged on AreAnyOptionsSelected, but that computed
    /// property never raises it, so the explicit RaiseCanExecuteChanged calls are what refresh the
    /// enabled state.
    /// </summary>
    public DelegateCommand<string> StartCustomScanCommand =>
      _startCustomScanCommand ?? (_startCustomScanCommand =
        new DelegateCommand<string>(StartCustomScan).ObservesCanExecute(() =>
          AreAnyOptionsSelected));

    public bool ScanMemoryObjects
    {
      get => _scanMemoryObjects;
      set
      {
        SetProperty(ref _scanMemoryObjects, value);
        // Re-query after every change, since turning off the last option with no folder checked
        // must disable the start command.
        StartCustomScanCommand.RaiseCanExecuteChanged();
      }
    }

    public bool ScanRegistryStartupItems
    {
      get => _scanRegistryStartupItems;
      set
      {
        SetProperty(ref _scanRegistryStartupItems, value);
        StartCustomScanCommand.RaiseCanExecuteChanged();
      }
    }

    public bool ScanWithinArchives
    {
      get => _scanWithinArchives;
      set
      {
        SetProperty(ref _scanWithinArchives, value);
        StartCustomScanCommand.RaiseCanExecuteChanged();
      }
    }

    public bool ScanForRootkits
    {
      get => _scanForRootkits;
      set
      {
        SetProperty(ref _scanForRootkits, value);
        StartCustomScanCommand.RaiseCanExecuteChanged();
      }
    }

    /// <summary>
    /// The handling choices don't re-query the start command, because AreAnyOptionsSelected doesn't
    /// read them.
    /// </summary>
    public _PupPumHandling PumHandling
    {
      get => _pumHandling;
      set => SetProperty(ref _pumHandling, value);
    }

    public _PupPumHandling PupHandling
    {
      get => _pupHandling;
      set => SetProperty(ref _pupHandling, value);
    }

    /// <summary>
    /// Shared by both handling pickers: delete, ignore and quarantine, as set in the field
    /// initializer.
    /// </summary>
    public _PupPumHandling[] HandlingOptions
    {
      get => _handlingOptions;
      set => SetProperty(ref _handlingOptions, value);
    }

    public ObservableCollection<DirectoryModel> TreeModel { get; set; }

    #region INavigationAware

    /// <summary>
    /// False lets Prism remove this view from its region once navigation leaves it.
    /// </summary>
    public bool KeepAlive => false;

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
    }

    /// <summary>
    /// Returning true lets Prism reuse an existing instance for a navigation to this view.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
      return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    #endregion INavigationAware

    #region Command Functions

    private void CloseClicked(string automationId)
    {
      _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
    }

    /// <summary>
    /// Goes back to the advanced scanner modal; nothing chosen here is stored.
    /// </summary>
    private void OnBackCommand(string automationId)
    {
      _eventAggregator.GetEvent<DisplaySecondaryModalEvent>()
        .Publish(SecondaryModalType.AdvancedScanner, null);
    }

    private void StartCustomScan(string automationId)
    {
      var folderList = GetSelectedFoldersList();

      // A rootkit check needs the system drive root among the checked folders; e.g. with the
      // system directory on C:, checking only "D:\" with rootkits on shows the error and starts
      // nothing.
      if (!RootSelected(folderList) && ScanForRootkits)
      {
        var dialogParameters = new DialogParameters
        {
          { "title", TranslationService.GetValue("CustomScanOptionsError") },
          { "header", TranslationService.GetValue("CustomScanOptionsErrorNotificationHeader") },
          { "body", TranslationService.GetValue("CustomScanOptionsErrorNotificationBody") },
          { "buttonTextPrimary", TranslationService.GetValue("Ok") },
          { "buttonResultPrimary", ButtonResult.OK },
          { "showSecondaryButton", false },
          { "height", 240 },
          { "width", 456 },
          { "automationID", "dialogCustomScanError" }
        };

        // The result is ignored and the method returns, so no scan starts and this modal stays
        // open for the user to adjust.
        _dialogService.ShowDialog("SimpleDialog", dialogParameters, result => { });
        return;
      }

      // Rebuilt from the current toggles and tree right before starting, so each start gets its
      // own parameter object.
      SetScanParameters();
      _scanService.StartScan(_scanParameters);

      var amplitudeEventProperties = new AmplitudeEventProperties
      {
        Source = _rootTelemetry + "." + automationId,
        ScanTrigger = "manual",
        ScanType = "custom",
      };
      _amplitudeService.AddEvent("Start Scan", amplitudeEventProperties);

      // The modal closes only after a scan has been started.
      _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
    }

    #endregion Command Functions

    #region Tree Functions

    private void LoadDirectories()
    {
      // Only a value that casts to int 1 shows hidden folders in the tree; a missing value (null)
      // or any other number leaves them hidden.
      var showHiddenFiles = _osFacilities.ReadRegistryValueData(CommonStrings.RegistryWindowsExplorerAdvanced, "Hidden");

      _showHiddenFiles = false;

      if (showHiddenFiles != null && (int)showHiddenFiles == 1)
      {
        _showHiddenFiles = true;
      }

      // One root node per drive; e.g. a drive named "C:\" gives a node whose Name and
      // DirectoryPath are both "C:\".
      foreach (var drive in DriveInfo.GetDrives())
      {
        var directoryInfo = new DirectoryInfo(drive.Name);
        var directoryModel = new DirectoryModel(parentModel: null, footerModel: null, isRootNode: true,
          showHiddenFiles: _showHiddenFiles)
        {
          Name = directoryInfo.Name,
          DirectoryPath = directoryInfo.FullName,
        };

        // Seeds each root with an empty checked-folder list before it joins the tree.
        directoryModel.AddCheckedFolders(new List<string>());
        TreeModel.Add(directoryModel);
      }
    }

    private bool RootSelected(List<string> folderList)
    {
      // E.g. a system directory of "C:\Windows\system32" gives "C:\"; Contains then needs that
      // exact string among the selected folders.
      var driveName = Path.GetPathRoot(Environment.SystemDirectory);
      return folderList.Contains(driveName);
    }

    #endregion Tree Functions

    #region Private Functions

    private void SetScanParameters()
    {
      _scanParameters = _scanController.CreateScanParameters(_ScanType.SCAN_TYPE_CUSTOM);

      // Startup and registry scanning both follow the single ScanRegistryStartupItems toggle.
      _scanParameters.ScanStartup = ScanRegistryStartupItems;
      _scanParameters.ScanRegistry = ScanRegistryStartupItems;
      _scanParameters.ScanArchives = ScanWithinArchives;
      _scanParameters.ScanMemory = ScanMemoryObjects;

      _scanParameters.PumHandling = PumHandling;
      _scanParameters.PupHandling = PupHandling;

      var folderList = GetSelectedFoldersList();

      // Repeats StartCustomScan's check, so ScanRootkit is set only when rootkits are wanted and
      // the system root is checked; otherwise it keeps the value from CreateScanParameters.
      if (RootSelected(folderList) && ScanForRootkits)
      {
        _scanParameters.ScanRootkit = ScanForRootkits;
      }

      // An empty list adds no paths, which happens when only toggles enabled the start command.
      foreach (var folderPath in folderList)
      {
        _scanParameters.AddCustomScanPath(folderPath);
      }
    }

    /// <summary>
    /// Collects the selected folders from every root on each query, so the start command stays
    /// enabled as long as a single folder anywhere is checked.
    /// </summary>
    private bool AreAnyOptionsSelected => ScanMemoryObjects || ScanRegistryStartupItems || ScanWithinArchives ||
                                          ScanForRootkits || GetSelectedFoldersList().Count > 0;

    /// <summary>
    /// Concatenates each drive root's selected folders in TreeModel order; empty when nothing is
    /// checked.
    /// </summary>
    private List<string> GetSelectedFoldersList()
    {
      var foldersList = new List<string>();
      foreach (var rootNode in TreeModel)
      {
        foldersList.AddRange(rootNode.GetSelectedFolders());
      }

      return foldersList;
    }

    #endregion Private Functions

    /// <summary>
    /// Memory, registry and startup, and archive scanning start on while rootkits start off, so the
    /// start command is enabled when the dialog opens even with no folder checked.
    /// </summary>
    private bool _scanMemoryObjects = true;
    private bool _scanRegistryStartupItems = true;
    private bool _scanWithinArchives = true;
    private _PupPumHandling _pumHandling = _PupPumHandling.PUP_HANDLING_DELETE;
    private _PupPumHandling _pupHandling = _PupPumHandling.PUP_HANDLING_DELETE;

    private _PupPumHandling[] _handlingOptions =
      {
        _PupPumHandling.PUP_HANDLING_DELETE,
        _PupPumHandling.PUP_HANDLING_IGNORE,
        _PupPumHandling.PUP_HANDLING_QUARANTINE
      };
  }
}
