/*
 * Collects the options and folders for a scheduled custom scan, one step in a chain of secondary
 * modals. InitializeValues receives a shared ScanParameters object and can restore the checkboxes,
 * the PUP/PUM handling and the ticked folders from it. When an existing schedule is being edited,
 * the values come from that schedule's original parameters instead. Next writes the choices back
 * into the shared object, checks that the rootkit option has the system drive root ticked, and
 * then opens the time/date step. Next is enabled only while some option or folder is selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using PelvaZo.Core;
using PelvaZo.Core.Interfaces;
using static PelvaZo.Enums.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Models;
using PelvaZo.Services;
using Draberia.Protection.Interop;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace PelvaZo.ViewModels;

public class ScheduleScanConfigureViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
{
    private readonly IEventAggregator _eventAggregator;
    private readonly IOSFacilities _osFacilities;
    private readonly IDialogService _dialogService;

    /// <summary>
    /// Comes from the "scanParameters" navigation parameter and is changed in place by
    /// SetScanParameters. It must be passed before Next is used, because it is read without a null
    /// check.
    /// </summary>
    private ScanParameters _scanParameters;

    private DelegateCommand _backCommand;
    private DelegateCommand _nextCommand;
    private DelegateCommand _checkedCommand;
    private DelegateCommand<string> _closeCommand;

    /// <summary>
    /// Holds one root node per drive. It is cleared and rebuilt on every navigation to this view.
    /// </summary>
    public ObservableCollection<DirectoryModel> TreeModel { get; set; } = new();

    /// <summary>
    /// By default memory, startup/registry and archive scanning are on and rootkit scanning is off.
    /// </summary>
    private bool _scanMemoryObjects = true;
    private bool _scanRegistryStartupItems = true;
    private bool _scanWithinArchives = true;
    private bool _scanForRootkits;
    private bool _showBackButton = true;
    private bool _showHiddenFiles;
    /// <summary>
    /// Set when a "scanToEdit" parameter arrives. It makes Next pass the edited scan and its
    /// original parameters on to the next step.
    /// </summary>
    private bool _editingMode;

    private _PupPumHandling _pumHandling = _PupPumHandling.Heuristics;
    private _PupPumHandling _pupHandling = _PupPumHandling.Heuristics;
    /// <summary>
    /// The choices offered for both the PUP and the PUM handling selectors.
    /// </summary>
    private _PupPumHandling[] _handlingOptions = { _PupPumHandling.Heuristics, _PupPumHandling.Disabled, _PupPumHandling.Quarantine };
    private ScanParameters _originalScanParameters;
    private ScheduledScan _scanToEdit;

    public ScheduleScanConfigureViewModel(IEventAggregator eventAggregator, IOSFacilities osFacilities,
        IDialogService dialogService)
    {
        _eventAggregator = eventAggregator;

        _osFacilities = osFacilities;
        _dialogService = dialogService;
    }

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

    #region Commands

    public DelegateCommand BackCommand =>
        _backCommand ??= new DelegateCommand(OnBackCommand);

    /// <summary>
    /// AreAnyOptionsSelected is computed and raises no change notification. The setters and
    /// CheckedCommand therefore call RaiseCanExecuteChanged to refresh the Next button.
    /// </summary>
    public DelegateCommand NextCommand =>
        _nextCommand ??= new DelegateCommand(OnNextCommand).ObservesCanExecute(() => AreAnyOptionsSelected);

    /// <summary>
    /// Ticking a folder in the tree does not go through the option setters. This command
    /// re-evaluates whether Next is enabled after such a click.
    /// </summary>
    public DelegateCommand CheckedCommand =>
        _checkedCommand ??= new DelegateCommand(NextCommand.RaiseCanExecuteChanged);

    public DelegateCommand<string> CloseCommand =>
        _closeCommand ??= new DelegateCommand<string>(OnCloseCommand);

    #endregion

    public bool KeepAlive => false;

    #region Properties binding

    public bool ScanMemoryObjects
    {
        get => _scanMemoryObjects;
        set
        {
            SetProperty(ref _scanMemoryObjects, value);
            // Unticking the last option can disable Next and ticking one can enable it, so the
            // button state is refreshed on every change.
            NextCommand.RaiseCanExecuteChanged();
        }
    }

    public bool ScanRegistryStartupItems
    {
        get => _scanRegistryStartupItems;
        set
        {
            SetProperty(ref _scanRegistryStartupItems, value);
            NextCommand.RaiseCanExecuteChanged();
        }
    }

    public bool ScanWithinArchives
    {
        get => _scanWithinArchives;
        set
        {
            SetProperty(ref _scanWithinArchives, value);
            NextCommand.RaiseCanExecuteChanged();
        }
    }

    public bool ScanForRootkits
    {
        get => _scanForRootkits;
        set
        {
            SetProperty(ref _scanForRootkits, value);
            NextCommand.RaiseCanExecuteChanged();
        }
    }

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

    public _PupPumHandling[] HandlingOptions
    {
        get => _handlingOptions;
        set => SetProperty(ref _handlingOptions, value);
    }

    public bool ShowBackButton
    {
        get => _showBackButton;
        set => SetProperty(ref _showBackButton, value);
    }

    /// <summary>
    /// Goes back to the ScheduleScan step. Nothing chosen here is written to the parameters.
    /// </summary>
    private void OnBackCommand()
    {
        _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(SecondaryModalType.ScheduleScan);
    }

    /// <summary>
    /// SetScanParameters runs before the rootkit check. When the check fails, the options and
    /// folders have already been written but ScanRootkit has not, and the user stays on this page
    /// after the error dialog.
    /// </summary>
    private void OnNextCommand()
    {
        SetScanParameters();

        var foldersSelected = GetSelectedFoldersList();
        if (!RootSelected(foldersSelected) && ScanForRootkits)
        {
            return;
        }

        var parameters = new NavigationParameters
        {
            { "scanType", _scanParameters.ScanType },
            { "scanParameters", _scanParameters }
        };
        // In editing mode the next step also receives the scan being edited and its original
        // parameters.
        if (_editingMode)
        {
            parameters.Add("scanToEdit", _scanToEdit);
            parameters.Add("origScanParameters", _originalScanParameters);
        }

        _eventAggregator.GetEvent<DisplaySecondaryModalEvent>()
            .Publish(SecondaryModalType.ScheduleScanTimeDate, parameters);
    }

    private void OnCloseCommand(string automationId)
    {
        _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
    }

    /// <summary>
    /// Compares against the root of the system directory. For example, "C:\Windows\system32" gives
    /// "C:\", and the list must hold exactly that string to count.
    /// </summary>
    private bool RootSelected(List<string> folderList)
    {
        return folderList.Contains(Path.GetPathRoot(Environment.SystemDirectory));
    }

    private void SetScanParameters()
    {
        // One checkbox controls both the startup and the registry scan flags.
        _scanParameters.ScanStartup = ScanRegistryStartupItems;
        _scanParameters.ScanRegistry = ScanRegistryStartupItems;
        _scanParameters.ScanArchives = ScanWithinArchives;
        _scanParameters.ScanMemory = ScanMemoryObjects;

        _scanParameters.PumHandling = PumHandling;
        _scanParameters.PupHandling = PupHandling;

        var foldersSelected = GetSelectedFoldersList();
        // Rootkit scanning is accepted only when the system drive root is among the ticked
        // folders. Otherwise an error dialog is shown and ScanRootkit keeps its earlier value.
        if (!RootSelected(foldersSelected) && ScanForRootkits)
        {
            var errorDialogParameters = new DialogParameters
            {
                { "title", TranslationService.GetValue("CustomScanOptionsError") },
                { "header", TranslationService.GetValue("CustomScanOptionsErrorNotificationHeader") },
                { "body", TranslationService.GetValue("CustomScanOptionsErrorNotificationBody") },
                { "buttonTextPrimary", TranslationService.GetValue("Ok") },
                { "buttonResultPrimary", ButtonResult.OK },
                { "showSecondaryButton", false },
                { "height", 240 },
                { "width", 456 },
                { "automationID", "dialogCustomScanOptionsError" }
            };

            // The dialog only informs the user, so its result is ignored.
            _dialogService.ShowDialog("SimpleDialog", errorDialogParameters, r => { });
        }
        else
        {
            _scanParameters.ScanRootkit = ScanForRootkits;
        }

        // The ticked folders replace the stored ones on every press of Next, so a folder unticked
        // while creating or editing the schedule leaves it.
        _scanParameters.ClearCustomScanPaths();
        foreach (var folder in foldersSelected)
        {
            _scanParameters.AddCustomScanPath(folder);
        }
    }

    /// <summary>
    /// Function used to load folders in a tree and have checkboxes checked
    /// </summary>
    private void LoadDirectories(List<string> folders)
    {
        // Reads the Explorer "Hidden" setting. Only a value of exactly 1 turns on hidden folders
        // for the drive models, while a missing value leaves them off.
        var regObject =
            _osFacilities.ReadRegistryValueData(CommonStrings.RegistryWindowsExplorerAdvanced, "Hidden");

        _showHiddenFiles = false;
        if (regObject != null && (int)regObject == 1)
        {
            _showHiddenFiles = true;
        }

        // Every drive that GetDrives reports becomes a root node named by its root path, such as
        // "C:\".
        var driveList = DriveInfo.GetDrives();

        foreach (var drive in driveList)
        {
            var dir = new DirectoryInfo(drive.Name);
            var driveModel = new DirectoryModel(isRoot: true, _showHiddenFiles)
            {
                Name = dir.Name,
                DirectoryPath = dir.FullName
            };

            // Ticks any of the restored folders that fall under this drive.
            driveModel.AddCheckedFolders(folders);

            TreeModel.Add(driveModel);
        }
    }

    /// <summary>
    /// Clears the tree, takes the shared parameters, and restores values from them when
    /// "loadScanParameters" is true. A "scanToEdit" parameter is applied afterwards, so the
    /// original parameters of the edited scan win over the restored ones. The tree is built last so
    /// the chosen folders are ticked.
    /// </summary>
    private void InitializeValues(NavigationParameters navigationParameters)
    {
        TreeModel.Clear();
        var folders = new List<string>();

        if (navigationParameters.ContainsKey("scanParameters"))
        {
            _scanParameters = navigationParameters.GetValue<ScanParameters>("scanParameters");
        }

        if (navigationParameters.TryGetValue("loadScanParameters", out bool loadScanParameters) && loadScanParameters)
        {
            folders = _scanParameters.GetCustomScanPaths();
            ScanForRootkits = _scanParameters.ScanRootkit;
            ScanWithinArchives = _scanParameters.ScanArchives;
            ScanMemoryObjects = _scanParameters.ScanMemory;
            ScanRegistryStartupItems = _scanParameters.ScanRegistry;
            PupHandling = _scanParameters.PupHandling;
            PumHandling = _scanParameters.PumHandling;
        }

        if (navigationParameters.ContainsKey("scanToEdit"))
        {
            _scanToEdit = navigationParameters.GetValue<ScheduledScan>("scanToEdit");
            _originalScanParameters = navigationParameters.GetValue<ScanParameters>("origScanParameters");
            _editingMode = true;
            ShowBackButton = false;
            folders = _originalScanParameters.GetCustomScanPaths();
            ScanForRootkits = _originalScanParameters.ScanRootkit;
            ScanWithinArchives = _originalScanParameters.ScanArchives;
            ScanMemoryObjects = _originalScanParameters.ScanMemory;
            ScanRegistryStartupItems = _originalScanParameters.ScanRegistry;
            PupHandling = _originalScanParameters.PupHandling;
            PumHandling = _originalScanParameters.PumHandling;
        }
        LoadDirectories(folders);

        // Restored options or ticked folders may have changed whether Next is allowed, so its
        // state is refreshed once the tree exists.
        NextCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Only the four checkboxes and the ticked folders count here. The PUP and PUM handling choices
    /// never enable Next on their own.
    /// </summary>
    private bool AreAnyOptionsSelected =>
        ScanMemoryObjects || ScanRegistryStartupItems || ScanWithinArchives || ScanForRootkits ||
        GetSelectedFoldersList().Count > 0;

    /// <summary>
    /// Gathers the ticked folders under every drive root into one list, in drive order.
    /// </summary>
    private List<string> GetSelectedFoldersList()
    {
        var foldersSelected = new List<string>();
        foreach (var folder in TreeModel)
        {
            foldersSelected.AddRange(folder.GetSelectedFolders());
        }

        return foldersSelected;
    }

    #endregion
}
