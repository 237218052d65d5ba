/*
 * Adds a new file-path exclusion or edits an existing one in a modal step. If navigation supplies
 * an "exclusion" item, the view enters edit mode with that item's location prefilled, and saving
 * updates it by ID; otherwise saving adds a new file exclusion. Resource holds the path from
 * browsing or editing, and Save stays disabled while it is empty. Every successful save closes the
 * modal.
 */
using Draberia.Protection.Interop;
using PelvaZo.Core;
using PelvaZo.Events;
using PelvaZo.Models;
using PelvaZo.Services;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System.Windows.Forms;

namespace PelvaZo.ViewModels;

public class AllowList_AddApplicationViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
{
    private readonly IEventAggregator _eventAggregator;
    private readonly IRegionManager _regionManager;
    private readonly IMWACService _mwacService;
    private readonly IFileDialogService _fileDialogService;

    public AllowList_AddApplicationViewModel(IEventAggregator eventAggregator, IRegionManager regionManager, IMWACService mwacService, IFileDialogService fileDialogService)
    {
        _eventAggregator = eventAggregator;
        _regionManager = regionManager;
        _mwacService = mwacService;
        _fileDialogService = fileDialogService;
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        if (navigationContext.Parameters.ContainsKey("exclusion"))
        {
            // Only this branch sets _editingItem, so IsEditing being true implies it is non-null,
            // which ExecuteSaveCommand relies on.
            _editingItem = navigationContext.Parameters.GetValue<AllowListItem>("exclusion");
            Resource = _editingItem.Location;
            IsEditing = true;
        }
    }

    public bool IsNavigationTarget(NavigationContext navigationContext) => true;

    public void OnNavigatedFrom(NavigationContext navigationContext) { }

    /// <summary>
    /// The view is not kept in its region, so Back followed by a later reopen starts without the
    /// previous path or edit state.
    /// </summary>
    public bool KeepAlive => false;

    private DelegateCommand<string>? _cancelCommand;

    public DelegateCommand<string> CancelCommand
        => _cancelCommand ?? (_cancelCommand = new DelegateCommand<string>(ExecuteCancelCommand));

    private DelegateCommand<string>? _backCommand;

    public DelegateCommand<string> BackCommand
        => _backCommand ?? (_backCommand = new DelegateCommand<string>(ExecuteBackCommand));

    private DelegateCommand<string>? _browseCommand;

    public DelegateCommand<string> BrowseCommand
        => _browseCommand ?? (_browseCommand = new DelegateCommand<string>(ExecuteBrowseCommand));

    private DelegateCommand<string>? _deleteCommand;

    public DelegateCommand<string> DeleteCommand
        => _deleteCommand ?? (_deleteCommand = new DelegateCommand<string>(ExecuteDeleteCommand));

    private DelegateCommand<string>? _saveCommand;

    /// <summary>
    /// Enabled only while CanExecuteSave holds; because that property is computed and sends no
    /// notification, the Resource setter re-queries the command.
    /// </summary>
    public DelegateCommand<string> SaveCommand
        => _saveCommand ?? (_saveCommand = new DelegateCommand<string>(ExecuteSaveCommand).ObservesCanExecute(() => CanExecuteSave));

    private bool _isEditing;
    private AllowListItem? _editingItem;
    private string _resource = string.Empty;

    public bool IsEditing
    {
        get { return _isEditing; }
        set { SetProperty(ref _isEditing, value); }
    }

    public string Resource
    {
        get { return _resource; }
        set
        {
            SetProperty(ref _resource, value);
            _saveCommand?.RaiseCanExecuteChanged();
        }
    }

    public bool CanExecuteSave => !string.IsNullOrEmpty(Resource);

    private void ExecuteCancelCommand(string automationId)
    {
        _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
    }

    private void ExecuteBackCommand(string automationId)
    {
        // Returns the secondary modal region to AllowList_SelectTypeView, discarding this view
        // since KeepAlive is false.
        _regionManager.RequestNavigate("MainWindowSecondaryModalRegion", "AllowList_SelectTypeView");
    }

    private void ExecuteBrowseCommand(string automationId)
    {
        var fileDialogResult = _fileDialogService.OpenFileDialog(TranslationService.GetValue(nameof(Resources.UIResources.Application)), PelvaZo.Core.CommonStrings.SelectApplication, string.Empty);
        if (fileDialogResult.DialogResult == DialogResult.OK)
        {
            // Cancelling the dialog or getting an empty name keeps the current Resource unchanged.
            if (!string.IsNullOrEmpty(fileDialogResult.FileName))
            {
                Resource = fileDialogResult.FileName;
            }
        }
    }

    private void ExecuteDeleteCommand(string automationId)
    {
        // Clearing the path disables Save through the Resource setter.
        Resource = string.Empty;
    }

    private void ExecuteSaveCommand(string automationId)
    {
        if (IsEditing)
        {
            // An edit keeps the item's ID and replaces its path with Resource, still as a file
            // exclusion.
            _mwacService.UpdateExclusion(_editingItem!.ID, _MwacExclusionType.File, Resource);
        }
        else
        {
            _mwacService.AddExclusion(_MwacExclusionType.File, Resource);
        }
        _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
    }
}
