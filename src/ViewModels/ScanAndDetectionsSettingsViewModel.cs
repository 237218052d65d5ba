/*
 * Backs the scan-and-detections settings page. Its bound properties read and write straight
 * through to the scanner controller, the real-time protection service and the policies service.
 * The constructor subscribes to their change events, so the view refreshes when a setting changes
 * elsewhere. Exclusion added, removed and cleared events from five services all lead to
 * UpdateAllowListStatus, which recounts distinct exclusion locations and sets the status text on
 * the UI context captured at construction. Both commands first consult tamper protection, then
 * either publish the allow-list modal or ask for confirmation before restoring defaults.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PelvaZo.Enums;
using PelvaZo.Extensions;
using PelvaZo.Interfaces;
using PelvaZo.Models;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;
using PelvaZo.UICommon;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace PelvaZo.ViewModels;

public class ScanAndDetectionsSettingsViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
{
    private readonly IEventAggregator _eventAggregator;
    private readonly IScannerController _scanController;
    private readonly IPoliciesService _policiesService;
    private readonly IARWService _arwService;
    private readonly IMWACService _mwacService;
    private readonly IAEService _aeService;
    private readonly IRTPService _rtpService;
    private readonly ILicenseService _licenseService;

    private DelegateCommand? _configureAllowListCommand;
    private DelegateCommand<string>? _restoreDefaultSettingsCommand;
    private readonly IDialogService _dialogService;
    /// <summary>
    /// Captured at construction and later dereferenced with the null-forgiving operator in
    /// UpdateAllowListStatus, so the instance must be built on a thread that has a synchronization
    /// context.
    /// </summary>
    private readonly SynchronizationContext? _uiContext = SynchronizationContext.Current;
    private string _allowListStatus = string.Empty;

    public ScanAndDetectionsSettingsViewModel(
        IEventAggregator eventAggregator,
        IScannerController scannerController,
        IPoliciesService policiesService,
        IRTPService rtpService,
        IAEService aeService,
        IARWService arwService,
        IMWACService mwacService,
        IDialogService dialogService,
        ILicenseService licenseService)
    {
        _eventAggregator = eventAggregator;
        _scanController = scannerController;
        _policiesService = policiesService;
        _rtpService = rtpService;
        _arwService = arwService;
        _mwacService = mwacService;
        _aeService = aeService;
        _dialogService = dialogService;
        _licenseService = licenseService;

        // Each handler ignores the event argument and only raises PropertyChanged, so bindings
        // reread the getters, which query the services again.
        _scanController.ScanRootkitChanged += _ => RaisePropertyChanged(nameof(ScanForRootkits));
        _scanController.ScanArchivesChanged += _ => RaisePropertyChanged(nameof(ScanArchives));
        _scanController.EnableShurikenOptionChanged += _ => RaisePropertyChanged(nameof(Shuriken));
        // Shuriken listens to both services because its getter combines the scanner flag and the
        // real-time protection flag.
        _rtpService.EnableShurikenChanged += _ => RaisePropertyChanged(nameof(Shuriken));
        _scanController.ScanPriorityChanged += _ => RaisePropertyChanged(nameof(ScanPriority));
        _scanController.PUMHandlingChanged += _ => RaisePropertyChanged(nameof(PumHandlingIndex));
        _scanController.PUPHandlingChanged += _ => RaisePropertyChanged(nameof(PupHandlingIndex));
        _policiesService.EnableContextMenuChanged += _ => RaisePropertyChanged(nameof(EnableContextMenu));

        // Any exclusion change in any of the five services recounts the whole combined allow list
        // rather than adjusting a stored count.
        _rtpService.ExclusionAdded += _ => UpdateAllowListStatus();
        _aeService.ExclusionAdded += _ => UpdateAllowListStatus();
        _arwService.ExclusionAdded += _ => UpdateAllowListStatus();
        _mwacService.ExclusionAdded += _ => UpdateAllowListStatus();
        _scanController.ScanExclusionAdded += _ => UpdateAllowListStatus();

        _rtpService.ExclusionRemoved += _ => UpdateAllowListStatus();
        _aeService.ExclusionRemoved += _ => UpdateAllowListStatus();
        _arwService.ExclusionRemoved += _ => UpdateAllowListStatus();
        _mwacService.ExclusionRemoved += _ => UpdateAllowListStatus();
        _scanController.ScanExclusionRemoved += _ => UpdateAllowListStatus();

        _rtpService.ExclusionsCleared += () => UpdateAllowListStatus();
        _aeService.ExclusionsCleared += () => UpdateAllowListStatus();
        _arwService.ExclusionsCleared += () => UpdateAllowListStatus();
        _mwacService.ExclusionsCleared += () => UpdateAllowListStatus();
        _scanController.ScanExclusionsCleared += () => UpdateAllowListStatus();
    }

    /// <summary>
    /// Recomputed on each arrival, because _allowListStatus starts empty and is otherwise set only
    /// when an exclusion event fires.
    /// </summary>
    public void OnNavigatedTo(NavigationContext navigationContext) => UpdateAllowListStatus();

    public bool IsNavigationTarget(NavigationContext navigationContext) => true;

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    /// <summary>
    /// False tells Prism to remove this view from the region when it is deactivated instead of
    /// keeping it alive.
    /// </summary>
    public bool KeepAlive => false;

    public DelegateCommand ConfigureAllowListCommand =>
        _configureAllowListCommand ??= new DelegateCommand(ExecuteConfigureAllowListCommand);

    /// <summary>
    /// The tamper lock is checked when the command is executed, not in CanExecute, so the password
    /// dialog shows only when the user asks for the restore.
    /// </summary>
    public DelegateCommand<string> RestoreDefaultSettingsCommand =>
        _restoreDefaultSettingsCommand ??= new DelegateCommand<string>(ExecuteRestoreDefaultSettingsCommand);

    public string AllowListStatus
    {
        get => _allowListStatus;
        set => SetProperty(ref _allowListStatus, value);
    }

    public bool ScanForRootkits
    {
        get => _scanController.ScanRootkit;

        set => _scanController.ScanRootkit = value;
    }

    public bool ScanArchives
    {
        get => _scanController.ScanArchives;

        set => _scanController.ScanArchives = value;
    }

    public bool Shuriken
    {
        // True only when both flags are on. For example, a scanner flag of true and a real-time
        // protection flag of false shows as off. Setting the property writes the same value to
        // both.
        get => _scanController.EnableShuriken && _rtpService.EnableShuriken;

        set => SetShuriken(value);
    }

    public int ScanPriority
    {
        // The view binds an integer index that is cast directly to and from the interop enum, so
        // the index must match the enum's underlying values.
        get => (int)_scanController.ScanPriority;

        set => _scanController.ScanPriority = (Draberia.Protection.Interop._ScanPriority)value;
    }

    public int PupHandlingIndex
    {
        // The getter reads only the scanner's value, while the setter writes both the scanner and
        // the real-time protection handling.
        get => (int)_scanController.PupHandling;

        set => SetPupHandlingIndex(value);
    }

    public int PumHandlingIndex
    {
        get => (int)_scanController.PumHandling;

        set => SetPumHandlingIndex(value);
    }

    public bool EnableContextMenu
    {
        get => _policiesService.EnableContextMenu;

        set => _policiesService.EnableContextMenu = value;
    }

    private void ExecuteConfigureAllowListCommand()
    {
        // A true result from TamperProtectionLock ends the command, so the modal is requested only
        // when the AllowList area does not stop it.
        if (TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)TamperProtectionArea.AllowList))
        {
            return;
        }

        // Nothing opens here directly: the request goes out through the event aggregator with a
        // null payload, and a subscriber shows the modal.
        _eventAggregator.GetEvent<Events.DisplayPrimaryModalEvent>().Publish(Enums.Enums.PrimaryModalType.AllowList, null);
    }

    private void ExecuteRestoreDefaultSettingsCommand(string automationId)
    {
        // A locked scan settings area stops the restore from being offered.
        if (TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)TamperProtectionArea.PreferencesScans))
        {
            return;
        }

        // Passed to the dialog as its automation identifier.
        const string dialogName = "dialogRestoreDefaultSettingsConfirmation";

        // The two buttons map to Yes and Cancel. Only Yes is acted on in the callback.
        var dialogParameters = new DialogParameters
        {
            { "header", TranslationService.GetValue("ResetSettingsConfirmationTitle") },
            { "body", TranslationService.GetValue("ResetScanAndDetectionsSettingsConfirmationContent") },
            { "buttonTextPrimary", TranslationService.GetValue("Confirm") },
            { "buttonTextSecondary", TranslationService.GetValue("Cancel") },
            { "buttonResultPrimary", ButtonResult.Yes },
            { "buttonResultSecondary", ButtonResult.Cancel },
            { "title", TranslationService.GetValue("ResetSettingsConfirmationTitle") },
            { "height", 230 },
            { "width", 460 },
            { "automationID", dialogName }
        };


        _dialogService.ShowDialog("SimpleDialog", dialogParameters, dialogResult =>
        {
            // Cancel or any other result leaves every setting untouched.
            if (dialogResult.Result != ButtonResult.Yes)
            {
                return;
            }

            // The license only chooses which restore method runs. The two methods apply the same
            // values.
            if (_licenseService.HasPremiumFeatures)
            {
                RestoreDefaultsForLicensed();
            }
            else
            {
                RestoreDefaultsForFree();
            }
        });
    }

    private string GetAllowListStatus()
    {
        int includedCount = GetAllowListCount();
        // For example, 0 yields the NotConfigured text, 1 formats ItemAdded with 1, and 4 formats
        // ItemsAdded with 4. A null translation is replaced by an empty format string.
        return includedCount switch
        {
            0 => TranslationService.GetValue("NotConfigured"),
            1 => string.Format(TranslationService.GetValue("ItemAdded") ?? "", includedCount),
            _ => string.Format(TranslationService.GetValue("ItemsAdded") ?? "", includedCount),
        };
    }

    private int GetAllowListCount()
    {
        // The empty seed list gives the UnionBy chain a starting sequence. Each service's
        // exclusions are projected to an AllowListItem carrying only a location, and a null list
        // is replaced by an empty sequence.
        var allowList = new List<AllowListItem>();

        // Scanner exclusions
        var scannerExclusionItems = _scanController.GetExclusionList()?.Select(x => new AllowListItem
        {
            Location = x.Path,
        });

        // AE exclusions
        var aeExclusionItems = _aeService.GetExclusionList()?.Select(x => new AllowListItem
        {
            Location = x.Path,
        });

        // ARW exclusions
        var arwExclusionItems = _arwService.GetExclusionList()?.Select(x => new AllowListItem
        {
            Location = x.Data,
        });

        // RTP exclusions
        var rtpExclusionItems = _rtpService.GetExclusionList()?.Select(x => new AllowListItem
        {
            Location = x.Path,
        });

        // MWAC exclusions
        var mwacExclusionItems = _mwacService.GetExclusionList()?.Select(x => new AllowListItem
        {
            Location = x.Path,
        });

        // UnionBy keeps one item per distinct Location across all five sources, compared with
        // default string equality, so a path excluded in several services counts once. For
        // example, scanner {a, b}, real-time protection {a} and ARW {c} give 3. ARW items use Data
        // instead of Path as their location.
        return allowList
            .UnionBy(scannerExclusionItems ?? Enumerable.Empty<AllowListItem>(), x => x.Location)
            .UnionBy(aeExclusionItems ?? Enumerable.Empty<AllowListItem>(), x => x.Location)
            .UnionBy(arwExclusionItems ?? Enumerable.Empty<AllowListItem>(), x => x.Location)
            .UnionBy(rtpExclusionItems ?? Enumerable.Empty<AllowListItem>(), x => x.Location)
            .UnionBy(mwacExclusionItems ?? Enumerable.Empty<AllowListItem>(), x => x.Location)
            .Count();
    }

    private void UpdateAllowListStatus()
    {
        // Send runs the update synchronously on the captured context and blocks the calling thread
        // until it finishes, so events raised off the UI thread still set the bound property on
        // it.
        _uiContext!.Send(x => AllowListStatus = GetAllowListStatus(), null);
    }

    /// <summary>
    /// Scan toggles, priority, context menu and PUP/PUM handling are reset first, then the
    /// exclusions of all five services are cleared.
    /// </summary>
    private void RestoreDefaultsForLicensed()
    {
        _scanController.ScanRootkit = false;
        _scanController.ScanArchives = true;
        SetShuriken();
        _scanController.ScanPriority = Draberia.Protection.Interop._ScanPriority.NORMAL;
        _policiesService.EnableContextMenu = true;
        // The Set helpers are used so that real-time protection receives the same handling option
        // as the scanner.
        SetPupHandlingIndex((int)Draberia.Protection.Interop._PupPumHandling.OPTION_QUARANTINE);
        SetPumHandlingIndex((int)Draberia.Protection.Interop._PupPumHandling.OPTION_QUARANTINE);
        _rtpService.ClearExclusions();
        _aeService.ClearExclusions();
        _arwService.ClearExclusions();
        _mwacService.ClearExclusions();
        _scanController.ClearScanExclusions();
    }

    private void RestoreDefaultsForFree()
    {
        _scanController.ScanRootkit = false;
        _scanController.ScanArchives = true;
        SetShuriken();
        _scanController.ScanPriority = Draberia.Protection.Interop._ScanPriority.NORMAL;
        _policiesService.EnableContextMenu = true;
        SetPupHandlingIndex((int)Draberia.Protection.Interop._PupPumHandling.OPTION_QUARANTINE);
        SetPumHandlingIndex((int)Draberia.Protection.Interop._PupPumHandling.OPTION_QUARANTINE);
        _rtpService.ClearExclusions();
        _aeService.ClearExclusions();
        _arwService.ClearExclusions();
        _mwacService.ClearExclusions();
        _scanController.ClearScanExclusions();
    }

    /// <summary>
    /// Defaults to true so the restore methods can call it without an argument. The scanner and
    /// real-time protection flags are always written together.
    /// </summary>
    private void SetShuriken(bool enabled = true)
    {
        _scanController.EnableShuriken = enabled;
        _rtpService.EnableShuriken = enabled;
    }

    private void SetPupHandlingIndex(int index)
    {
        // The same integer is cast into two different enums, which relies on _PupPumHandling and
        // _RtpPupPumHandling sharing numeric values.
        _scanController.PupHandling = (Draberia.Protection.Interop._PupPumHandling)index;
        _rtpService.PUPHandling = (Draberia.Protection.Interop._RtpPupPumHandling)index;
    }

    private void SetPumHandlingIndex(int index)
    {
        _scanController.PumHandling = (Draberia.Protection.Interop._PupPumHandling)index;
        _rtpService.PUMHandling = (Draberia.Protection.Interop._RtpPupPumHandling)index;
    }
}
