/*
 * Backs the dialog for adding or editing a protected application: display name, executable file
 * name and family. OnNavigatedTo receives the entry to edit plus the user, default and hidden
 * application lists, and must run before Confirm, which reads all of them. Confirm closes the
 * modal and checks the entered file name against the hidden list and both visible lists. On a
 * match it shows an already-protected dialog; otherwise it writes the values into the passed entry
 * and sends them to _aeService, modifying the stored app in edit mode or adding a new one. Browse
 * fills the file name from a file dialog, keeping only the part after the last backslash.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Draberia.Protection.Interop;
using PelvaZo.Core;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Models;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace PelvaZo.ViewModels
{
  /// <summary>
  /// Popup control that appears allowing users to protect an application.
  /// </summary>
  public class ProtectApplicationViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
  {
    private readonly IEventAggregator _eventAggregator;
    private readonly IFileDialogService _fileDialogService;
    private readonly IDialogService _dialogService;
    private readonly IAEService _aeService;
    private string _applicationName;
    private string _applicationFile;
    private _AeAppFamilyId _familyType;
    private readonly _AeAppFamilyId[] _familyTypes;
    /// <summary>
    /// Set only from the "editMode" navigation parameter; while false, Confirm adds a new app and
    /// the button reads Add.
    /// </summary>
    private bool _editMode;
    /// <summary>
    /// The entry handed in by the caller; Confirm changes this object in place, so the caller's
    /// reference sees the new values.
    /// </summary>
    private ProtectedApplicationDataModel _applicationModel;
    private ObservableCollection<ProtectedApplicationDataModel> _userApplications;
    private ObservableCollection<ProtectedApplicationDataModel> _defaultApplications;
    /// <summary>
    /// Matched in IsAppHidden by both file name and display name.
    /// </summary>
    private List<ProtectedApp> _hiddenApplications;

    private DelegateCommand<string> _closeCommand;
    private DelegateCommand<string> _confirmCommand;
    private DelegateCommand _browseCommand;

    public ProtectApplicationViewModel(IEventAggregator eventAggregator, IFileDialogService fileDialogService, IDialogService dialogService, IAEService aeService)
    {
      _eventAggregator = eventAggregator;
      _fileDialogService = fileDialogService;
      _dialogService = dialogService;
      _aeService = aeService;
    }

    public DelegateCommand<string> CloseCommand =>
      _closeCommand ?? (_closeCommand = new DelegateCommand<string>(OnCloseCommand));

    public DelegateCommand<string> ConfirmCommand =>
     _confirmCommand ?? (_confirmCommand = new DelegateCommand<string>(OnConfirmCommand));

    public DelegateCommand BrowseCommand =>
      _browseCommand ?? (_browseCommand = new DelegateCommand(OnBrowseCommand));

    public string ApplicationName
    {
      get => _applicationName;
      set
      {
        SetProperty(ref _applicationName, value);
        // AddEnabled is computed, so its change must be announced whenever either of its two
        // inputs changes.
        RaisePropertyChanged(nameof(AddEnabled));
      }
    }

    public string ApplicationFile
    {
      get => _applicationFile;
      set
      {
        SetProperty(ref _applicationFile, value);
        RaisePropertyChanged(nameof(AddEnabled));
      }
    }

    public _AeAppFamilyId Family
    {
      get => _familyType;
      set => SetProperty(ref _familyType, value);
    }

    /// <summary>
    /// Both fields must be non-empty; e.g. name "Editor" with file "" gives false.
    /// </summary>
    public bool AddEnabled => !string.IsNullOrEmpty(ApplicationFile) && !string.IsNullOrEmpty(ApplicationName);

    public _AeAppFamilyId[] Families => _familyTypes;

    /// <summary>
    /// Computed from _editMode, so OnNavigatedTo raises its change once the mode is known.
    /// </summary>
    public string ConfirmButtonText => _editMode ? TranslationService.GetValue("Save") : TranslationService.GetValue("Add");

    public bool KeepAlive => false;

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
      var parameters = navigationContext.Parameters;
      // The caller must supply "protectedApplication", since its fields are read at the end of
      // this method.
      _applicationModel = parameters.GetValue<ProtectedApplicationDataModel>("protectedApplication");
      _userApplications = parameters.GetValue<ObservableCollection<ProtectedApplicationDataModel>>("userApplications");
      _defaultApplications = parameters.GetValue<ObservableCollection<ProtectedApplicationDataModel>>("defaultApplications");
      _hiddenApplications = parameters.GetValue<List<ProtectedApp>>("hiddenApplications");
      bool editMode;
      // When "editMode" is absent, _editMode keeps its prior value, false on a new instance, and
      // the button text stays Add.
      if (parameters.TryGetValue("editMode", out editMode))
      {
        _editMode = editMode;
        RaisePropertyChanged(nameof(ConfirmButtonText));
      }
      // Loads the entry's current values into the bound fields; the ApplicationFile and
      // ApplicationName setters also refresh AddEnabled.
      Family = _applicationModel.ProgramType;
      ApplicationFile = _applicationModel.FileName;
      ApplicationName = _applicationModel.ApplicationName;
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
      return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    private void OnCloseCommand(string automationId)
    {
      _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
    }

    private void OnConfirmCommand(string automationId)
    {
      // The entered values are checked on a copy, so the shared list entry changes only once they are accepted.
      var edited = new ProtectedApplicationDataModel { Id = _applicationModel.Id, ApplicationName = ApplicationName, FileName = ApplicationFile };
      // The form closes before the checks, so when a duplicate is found the entered values are not
      // kept anywhere.
      _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();

      // The hidden check is kept apart so the dialog can tell an internally protected app from one
      // already in a list.
      var appIsHidden = IsAppHidden(edited);

      if (appIsHidden || IsAppAlreadyInList(edited))
      {
        ShowAlreadyProtectedDialog(appIsHidden);
      }
      else
      {
        // Only after both checks pass is the shared entry changed, and Protected is always set
        // true.
        _applicationModel.ApplicationName = ApplicationName;
        _applicationModel.FileName = ApplicationFile;
        _applicationModel.ProgramType = Family;
        _applicationModel.Protected = true;
        if (_editMode)
        {
          // The stored app is looked up by Id; if none is found, the shared entry is still updated
          // but nothing is sent to the service.
          var protectedApp = _aeService.GetProtectedApp(_applicationModel.Id);
          if (protectedApp != null)
          {
            protectedApp.DisplayName = _applicationModel.ApplicationName;
            protectedApp.FileName = _applicationModel.FileName;
            protectedApp.Family = _applicationModel.ProgramType;
            protectedApp.Shielded = _applicationModel.Protected;
            _aeService.ModProtectedApp(protectedApp);
          }
        }
        else
        {
          // A new app is added with the same values just written to the shared entry.
          _aeService.AddProtectedApp(_applicationModel.ApplicationName, _applicationModel.FileName,
            _applicationModel.ProgramType, _applicationModel.Protected);
        }
      }
    }

    private void ShowAlreadyProtectedDialog(bool hidden)
    {
      var dialogParameters = new DialogParameters
      {
        { "header", TranslationService.GetValue("ProtectedApplications") },
        { "body", hidden
          ? TranslationService.GetValue("ApplicationAlreadyInternallyProtected")
          : TranslationService.GetValue("ApplicationAlreadyProtected")
        },
        { "showSecondaryButton", false },
        { "buttonTextPrimary", TranslationService.GetValue("Ok") },
        { "buttonResultPrimary", ButtonResult.OK },
        { "title", TranslationService.GetValue("ProtectedApplications") },
        { "height", 200 },
        { "width", 456 },
        { "automationID", "dialogApplicationAlreadyProtected" }
      };

      // Passing a null callback means the dialog's result is not acted on.
      _dialogService.ShowDialog("SimpleDialog", dialogParameters, null);
    }

    /// <summary>
    /// A duplicate needs a case-insensitive file name match and a different Id, so an edited app
    /// never clashes with itself; e.g. editing Id "7" to "app.exe" conflicts with another entry
    /// holding "APP.EXE".
    /// </summary>
    private bool IsAppAlreadyInList(ProtectedApplicationDataModel appToCheck)
    {
      var comparisonCase = StringComparison.OrdinalIgnoreCase;
      var existingProtectedApp = _userApplications.FirstOrDefault(x =>
        string.Equals(x.FileName, appToCheck.FileName, comparisonCase)
        & !string.Equals(x.Id, appToCheck.Id, comparisonCase));
      var existingDefaultProtectedApp = _defaultApplications.FirstOrDefault(x =>
        string.Equals(x.FileName, appToCheck.FileName, comparisonCase) &
        !string.Equals(x.Id, appToCheck.Id, comparisonCase));

      return existingProtectedApp != null || existingDefaultProtectedApp != null;
    }

    /// <summary>
    /// Both file name and display name must match, ignoring case; the same file under another
    /// display name is not treated as hidden.
    /// </summary>
    private bool IsAppHidden(ProtectedApplicationDataModel appToCheck)
    {
      var comparisonCase = StringComparison.OrdinalIgnoreCase;
      return _hiddenApplications.Exists(x => string.Equals(x.FileName, appToCheck.FileName, comparisonCase) &&
                                             string.Equals(x.DisplayName, appToCheck.ApplicationName, comparisonCase));
    }

    private void OnBrowseCommand()
    {
      var fileName = GetFileName();
      // A cancelled dialog leaves the current file name as it was.
      if (fileName == null)
      {
        return;
      }

      ApplicationFile = fileName;
    }

    private string GetFileName()
    {
      FileDialogResult fileResult = _fileDialogService.OpenFileDialog(TranslationService.GetValue("Open"), CommonStrings.ApplicationsAllFiles, "");

      if (fileResult.DialogResult == System.Windows.Forms.DialogResult.OK)
      {
        // Keeps only the text after the last backslash, e.g. "C:\Tools\app.exe" gives "app.exe"; a
        // path with no backslash is returned whole.
        var splittedFileName = fileResult.FileName.Split('\\');
        return splittedFileName[^1];
      }
      return null;
    }
  }
}
