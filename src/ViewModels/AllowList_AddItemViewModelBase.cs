/*
 * Shared base of the allow list add pages: it holds the entry text and the edit state, and
 * subclasses supply only Save. Navigation with an "exclusion" parameter fills Resource from that
 * item and turns on edit mode. The Save command runs Save and then publishes
 * CloseSecondaryModalEvent; Cancel closes without saving, and Back returns to the type picker.
 */
using PelvaZo.Events;
using PelvaZo.Models;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace PelvaZo.ViewModels;

/// <summary>
/// The add pages of the allow list, modelled on AllowList_AddApplicationViewModel: one entry field,
/// an edit mode when navigation passes an "exclusion" item, and Save only while the entry is filled.
/// </summary>
public abstract class AllowList_AddItemViewModelBase : BindableBase, INavigationAware, IRegionMemberLifetime
{
    private readonly IEventAggregator _eventAggregator;
    private readonly IRegionManager _regionManager;
    private DelegateCommand<string> _cancelCommand;
    private DelegateCommand<string> _backCommand;
    private DelegateCommand<string> _saveCommand;
    private bool _isEditing;
    /// <summary>
    /// Starts empty, so Save is disabled until the user enters text.
    /// </summary>
    private string _resource = string.Empty;

    protected AllowList_AddItemViewModelBase(IEventAggregator eventAggregator, IRegionManager regionManager)
    {
        _eventAggregator = eventAggregator;
        _regionManager = regionManager;
    }

    protected AllowListItem EditingItem { get; private set; }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        // Without this parameter the page stays in add mode and EditingItem stays null; subclasses
        // must read it only while IsEditing is true.
        if (navigationContext.Parameters.ContainsKey("exclusion"))
        {
            EditingItem = navigationContext.Parameters.GetValue<AllowListItem>("exclusion");
            Resource = EditingItem.Location;
            IsEditing = true;
        }
    }

    public bool IsNavigationTarget(NavigationContext navigationContext) => true;

    public void OnNavigatedFrom(NavigationContext navigationContext) { }

    /// <summary>
    /// False lets Prism drop the view from the region on navigation away, so each visit gets a
    /// fresh instance and no leftover EditingItem.
    /// </summary>
    public bool KeepAlive => false;

    public DelegateCommand<string> CancelCommand
        => _cancelCommand ??= new DelegateCommand<string>(_ => _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish());

    public DelegateCommand<string> BackCommand
        => _backCommand ??= new DelegateCommand<string>(_ => _regionManager.RequestNavigate("MainWindowSecondaryModalRegion", "AllowList_SelectTypeView"));

    /// <summary>
    /// ObservesCanExecute re-evaluates on PropertyChanged for CanExecuteSave, but that computed
    /// property raises none itself.
    /// </summary>
    public DelegateCommand<string> SaveCommand
        => _saveCommand ??= new DelegateCommand<string>(ExecuteSaveCommand).ObservesCanExecute(() => CanExecuteSave);

    public bool IsEditing
    {
        get => _isEditing;
        set => SetProperty(ref _isEditing, value);
    }

    public string Resource
    {
        get => _resource;
        set
        {
            SetProperty(ref _resource, value);
            // This explicit raise is what refreshes the Save button as Resource changes;
            // whitespace-only text keeps it disabled.
            _saveCommand?.RaiseCanExecuteChanged();
        }
    }

    public bool CanExecuteSave => !string.IsNullOrWhiteSpace(Resource);

    /// <summary>Adds Resource to the engine, or replaces EditingItem with it.</summary>
    protected abstract void Save();

    private void ExecuteSaveCommand(string automationId)
    {
        // If Save throws, the exception propagates before the event is published, so the modal
        // stays open.
        Save();
        _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
    }
}
