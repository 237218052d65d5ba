/*
 * Drives a multi-page picker that adds one VPN connection rule to a require or bypass list passed
 * in through navigation. The rule targets an application, an IPv4 address or a port. OnNavigatedTo
 * stores the rule action and both rule collections, and every save path depends on them. The page
 * commands switch ConnectionRulesPage. The IDataErrorInfo indexer validates Ip and Port as the
 * view queries them and enables the matching save command. Each save normalises its input and
 * hands a ConnectionRule to AddRuleAndHandleConflicts, which creates it, ignores a same-action
 * duplicate, or moves it between lists after confirmation.
 */
using Draberia.Protection.Interop;
using PelvaZo.Core.Extensions;
using PelvaZo.Core.Interfaces;
using PelvaZo.Core.Models;
using PelvaZo.Events;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using CommonStrings = PelvaZo.Core.CommonStrings;

namespace PelvaZo.ViewModels;

public class AddVPNConnectionRuleViewModel : BindableBase, INavigationAware, IRegionMemberLifetime, IDataErrorInfo
{
    private readonly IFileDialogService _fileDialogService;
    private readonly IEventAggregator _eventAggregator;
    private readonly IOSFacilities _osFacilities;
    private readonly IDialogService _dialogService;
    private readonly IVPNService _vpnService;

    private ProcessDetailsWithIcon? _selectedProcess;
    /// <summary>
    /// Created on demand by LoadProcesses, then disposed and set back to null when its run
    /// completes, so each load attaches its handlers to a fresh worker.
    /// </summary>
    private BackgroundWorker? _backgroundWorker;

    private string _title = TranslationService.GetValue(nameof(Resources.UIResources.SelectRule));
    /// <summary>
    /// Index of the visible page: BackCommand sets 0, AddApplicationCommand 1, AddIpAddressCommand
    /// 2 and AddPortCommand 3.
    /// </summary>
    private int _connectionRulesPage = 0;
    private bool _isLoading;

    private string? _ip;
    private bool _isValidIp;

    private string? _port;
    private bool _isValidPort;

    /// <summary>
    /// Require or Bypass as received in navigation; it is stamped onto every new rule and decides
    /// which list CreateRule adds to.
    /// </summary>
    private _VPNConnectionRuleAction _ruleAction;

    /// <summary>
    /// Both collections come from the caller, and rules are added to and removed from these same
    /// instances, so the caller sees each change. They stay null until OnNavigatedTo runs, and the
    /// save paths dereference them without a check.
    /// </summary>
    private ObservableCollection<ConnectionRule>? _requireRules;
    private ObservableCollection<ConnectionRule>? _bypassRules;
    private readonly ObservableCollection<ProcessDetailsWithIcon> _processes = new();

    public AddVPNConnectionRuleViewModel(
        IEventAggregator eventAggregator,
        IOSFacilities osFacilities,
        IFileDialogService fileDialogService,
        IDialogService dialogService,
        IVPNService vpnService)
    {
        _eventAggregator = eventAggregator;
        _osFacilities = osFacilities;
        _fileDialogService = fileDialogService;
        _dialogService = dialogService;
        _vpnService = vpnService;
    }

    private DelegateCommand? _cancelCommand;
    public DelegateCommand CancelCommand
    => _cancelCommand ?? (_cancelCommand = new DelegateCommand(OnCancelCommand));

    private DelegateCommand? _saveIPCommand;
    public DelegateCommand SaveIPCommand
    => _saveIPCommand ?? (_saveIPCommand = new DelegateCommand(OnSaveIPCommand).ObservesCanExecute(() => IsValidIp));

    private DelegateCommand? _savePortCommand;
    public DelegateCommand SavePortCommand
    => _savePortCommand ?? (_savePortCommand = new DelegateCommand(OnSavePortCommand).ObservesCanExecute(() => IsValidPort));

    private DelegateCommand? _saveApplicationCommand;
    public DelegateCommand SaveApplicationCommand
    => _saveApplicationCommand ?? (_saveApplicationCommand = new DelegateCommand(OnSaveApplicationCommand).ObservesCanExecute(() => CanExecuteSaveApplicationCommand));

    private DelegateCommand? _backCommand;
    public DelegateCommand BackCommand
    => _backCommand ?? (_backCommand = new DelegateCommand(() =>
                                {
                                    ConnectionRulesPage = 0;
                                }));

    private DelegateCommand? _addApplicationCommand;
    public DelegateCommand AddApplicationCommand
    => _addApplicationCommand ?? (_addApplicationCommand = new DelegateCommand(() =>
                                {
                                    ConnectionRulesPage = 1;
                                    // The running process list is reloaded each time this page
                                    // opens.
                                    LoadProcesses();
                                }));

    private DelegateCommand? _addIpAddressCommand;
    public DelegateCommand AddIpAddressCommand
    => _addIpAddressCommand ?? (_addIpAddressCommand = new DelegateCommand(() =>
                                {
                                    ConnectionRulesPage = 2;
                                }));

    private DelegateCommand? _addPortCommand;
    public DelegateCommand AddPortCommand
    => _addPortCommand ?? (_addPortCommand = new DelegateCommand(() =>
                                {
                                    ConnectionRulesPage = 3;
                                }));

    private DelegateCommand? _browseCommand;
    public DelegateCommand BrowseCommand
    => _browseCommand ?? (_browseCommand = new DelegateCommand(OnBrowseCommand));

    public string Title
    {
        get { return _title; }
        set { SetProperty(ref _title, value); }
    }

    public int ConnectionRulesPage
    {
        get { return _connectionRulesPage; }
        set { SetProperty(ref _connectionRulesPage, value); }
    }

    public string? Ip
    {
        get { return _ip; }
        set { SetProperty(ref _ip, value); }
    }

    public bool IsValidIp
    {
        get { return _isValidIp; }
        set { SetProperty(ref _isValidIp, value); }
    }

    public string? Port
    {
        get { return _port; }
        set { SetProperty(ref _port, value); }
    }

    public bool IsValidPort
    {
        get { return _isValidPort; }
        set { SetProperty(ref _isValidPort, value); }
    }

    /// <summary>
    /// This value is computed and raises no change notice, so the SelectedProcess setter re-queries
    /// the save command itself.
    /// </summary>
    public bool CanExecuteSaveApplicationCommand { get => SelectedProcess != null; }

    public ObservableCollection<ProcessDetailsWithIcon> Processes => _processes;

    public ProcessDetailsWithIcon? SelectedProcess
    {
        get { return _selectedProcess; }
        set
        {
            SetProperty(ref _selectedProcess, value);
            _saveApplicationCommand?.RaiseCanExecuteChanged();
        }
    }

    public bool IsLoading
    {
        get { return _isLoading; }
        set { SetProperty(ref _isLoading, value); }
    }

    /// <summary>
    /// There is no object-level error; validation is reported per property through the indexer.
    /// </summary>
    public string Error => null!;

    /// <summary>
    /// The binding engine calls this for each bound property it validates. A null result means
    /// valid, and names other than Ip and Port are never flagged.
    /// </summary>
    public string this[string propertyName] => propertyName switch
    {
        "Ip" => IpLogic(),
        "Port" => PortLogic(),
        _ => null!
    };

    private string IpLogic()
    {
        // The field is set directly, so no PropertyChanged fires for IsValidIp and
        // ObservesCanExecute would not react; the explicit RaiseCanExecuteChanged makes the save
        // button re-check.
        _isValidIp = Ip?.IsValidIPv4(false) == true;
        SaveIPCommand.RaiseCanExecuteChanged();

        // An empty or null Ip disables saving but shows no message, so a blank field is not
        // flagged as an error.
        return !_isValidIp && !string.IsNullOrEmpty(Ip) ? TranslationService.GetValue(nameof(Resources.UIResources.InvalidIPv4)) : null!;
    }

    private string PortLogic()
    {
        // Same pattern as IpLogic: the field is set without notification, so the command is told
        // to re-check.
        _isValidPort = Port?.IsValidPort() == true;
        SavePortCommand.RaiseCanExecuteChanged();

        return !_isValidPort && !string.IsNullOrEmpty(Port) ? TranslationService.GetValue(nameof(Resources.UIResources.InvalidPort)) : null!;
    }

    public string? Path { get; set; }

    public bool KeepAlive => false;

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        // All three values are read on every navigation here, and the save paths rely on them
        // being set.
        _ruleAction = navigationContext.Parameters.GetValue<_VPNConnectionRuleAction>("ruleAction");
        _requireRules = navigationContext.Parameters.GetValue<ObservableCollection<ConnectionRule>>("requireRules");
        _bypassRules = navigationContext.Parameters.GetValue<ObservableCollection<ConnectionRule>>("bypassRules");
    }

    public bool IsNavigationTarget(NavigationContext navigationContext) => true;

    public void OnNavigatedFrom(NavigationContext navigationContext)
    { }

    private void OnCancelCommand()
    {
        _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
    }

    private void OnBrowseCommand()
    {
        var fileDialogResult = _fileDialogService.OpenFileDialog(TranslationService.GetValue(nameof(Resources.UIResources.Application)), CommonStrings.SelectApplication, string.Empty);

        if (fileDialogResult.DialogResult == DialogResult.OK)
        {
            // Path is assigned even when the returned name is empty; in that case no rule is added
            // and the modal stays open.
            Path = fileDialogResult.FileName;

            if (string.IsNullOrEmpty(fileDialogResult.FileName))
            {
                return;
            }

            var newRule = new ConnectionRule
            {
                Target = Path,
                RuleType = _VPNConnectionRuleType.Process
            };

            AddRuleAndHandleConflicts(newRule);
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }
    }

    private void OnSaveApplicationCommand()
    {
        // The command is only enabled while SelectedProcess is not null, which this null-forgiving
        // access relies on.
        Path = SelectedProcess!.Path;

        if (string.IsNullOrEmpty(Path))
        {
            return;
        }

        var newRule = new ConnectionRule
        {
            Target = Path,
            RuleType = _VPNConnectionRuleType.Process
        };

        AddRuleAndHandleConflicts(newRule);
        _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
    }

    private void OnSaveIPCommand()
    {
        Ip = string.Join(".", Ip!.Split('.').Select(x => int.Parse(x).ToString()));

        if (string.IsNullOrEmpty(Ip))
        {
            return;
        }

        var newRule = new ConnectionRule
        {
            Target = Ip,
            RuleType = _VPNConnectionRuleType.IPv4
        };

        AddRuleAndHandleConflicts(newRule);
        _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
    }

    private void OnSavePortCommand()
    {
        // Normalised the same way, so "0080" becomes "80" before the rule is built.
        Port = int.Parse(Port!).ToString();

        if (string.IsNullOrEmpty(Port))
        {
            return;
        }

        var newRule = new ConnectionRule
        {
            Target = Port,
            RuleType = _VPNConnectionRuleType.Port
        };

        AddRuleAndHandleConflicts(newRule);
        _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
    }

    /// <summary>
    /// Example: a bypass rule for "c:\app.exe" arrives while the require list holds "C:\App.exe".
    /// The match ignores case and the actions differ, so the dialog is shown. On Yes, the old rule
    /// leaves the service and the require list, and the new one is added to bypass. A match with
    /// the same action changes nothing, yet callers still close the modal.
    /// </summary>
    private void AddRuleAndHandleConflicts(ConnectionRule newRule)
    {
        if (newRule is null)
        { return; }
        newRule.RuleAction = _ruleAction;

        var existingRule = FindSimilarRule(newRule);

        // If no similar rule was found create a new one then stop executing
        if (existingRule is null)
        {
            CreateRule(newRule);
            return;
        }

        // If the new rule is different than the existing one and the user confirms that they want to move it
        // delete the existing rule and create a new one
        if (newRule.RuleAction != existingRule.RuleAction && AcceptedRuleConflictDialog(newRule))
        {
            // The old rule is removed from the service and from the opposite list before
            // CreateRule adds its replacement, so one target is not held under both actions.
            if (newRule.RuleAction == _VPNConnectionRuleAction.Bypass)
            {
                _vpnService.RemoveConnectionRule(existingRule);
                _requireRules!.Remove(existingRule);
                CreateRule(newRule);
            }

            if (newRule.RuleAction == _VPNConnectionRuleAction.Require)
            {
                _vpnService.RemoveConnectionRule(existingRule);
                _bypassRules!.Remove(existingRule);
                CreateRule(newRule);
            }
        }
    }

    private void CreateRule(ConnectionRule? connectionRule)
    {
        if (connectionRule is null)
        { return; }

        // Both known actions register the rule with the service and then append it to the matching
        // list; any other action adds it nowhere.
        switch (connectionRule!.RuleAction)
        {
            case _VPNConnectionRuleAction.Require:
                _vpnService.AddConnectionRule(connectionRule);
                _requireRules!.Add(connectionRule);
                break;
            case _VPNConnectionRuleAction.Bypass:
                _vpnService.AddConnectionRule(connectionRule);
                _bypassRules!.Add(connectionRule);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Matching uses Target alone, ignoring case and RuleType. The require list is searched before
    /// the bypass list, so its hit wins.
    /// </summary>
    private ConnectionRule? FindSimilarRule(ConnectionRule connectionRule) =>
        _requireRules!.FirstOrDefault(x => string.Equals(x.Target, connectionRule.Target, StringComparison.OrdinalIgnoreCase)) ??
        _bypassRules!.FirstOrDefault(x => string.Equals(x.Target, connectionRule.Target, StringComparison.OrdinalIgnoreCase));

    private bool AcceptedRuleConflictDialog(ConnectionRule newRule)
    {
        // The body stays empty if the action is neither Require nor Bypass.
        string body = "";

        if (newRule.RuleAction == _VPNConnectionRuleAction.Require)
        {
            body = string.Format(TranslationService.GetValue(nameof(Resources.UIResources.ConfirmMoveToRequireVpn)), newRule.Target);
        }
        else if (newRule.RuleAction == _VPNConnectionRuleAction.Bypass)
        {
            body = string.Format(TranslationService.GetValue(nameof(Resources.UIResources.ConfirmMoveToBypassVpn)), newRule.Target);
        }

        DialogParameters dialogParameters = new DialogParameters
        {
            { "header", TranslationService.GetValue(nameof(Resources.UIResources.RuleConflict)) },
            { "body", body },
            { "buttonTextPrimary", TranslationService.GetValue(nameof(Resources.UIResources.Yes)) },
            { "buttonTextSecondary", TranslationService.GetValue(nameof(Resources.UIResources.Cancel)) },
            { "buttonResultPrimary", ButtonResult.OK },
            { "buttonResultSecondary", ButtonResult.Cancel},
            { "title", TranslationService.GetValue(nameof(Resources.UIResources.RuleConflict)) },
            { "height", 280},
            { "width", 460},
            { "automationID", "dialogRuleConflict" },
        };

        bool accepted = false;
        // ShowDialog is modal and runs the callback when the dialog closes, so accepted is set
        // before it is returned; closing without the primary button counts as declined.
        _dialogService.ShowDialog("SimpleDialog", dialogParameters, r =>
        {
            accepted = r.Result == ButtonResult.OK;
        }
        );
        return accepted;
    }

    /// <summary>
    /// Load running applications
    /// </summary>
    private void LoadProcesses()
    {
        // This is set even when a run is already busy; that run's completion handler clears it.
        IsLoading = true;
        if (_backgroundWorker == null)
        {
            _backgroundWorker = new BackgroundWorker();
        }

        // While a load is in progress, nothing new starts and the list is not cleared, so repeated
        // opens do not stack handlers on one worker.
        if (_backgroundWorker.IsBusy == false)
        {
            Processes.Clear();
            _backgroundWorker.DoWork += (object sender, DoWorkEventArgs e) =>
            {
                e.Result = _osFacilities.GenerateProcessListWithIcons();
            };

            // BackgroundWorker raises this on the thread that started it, so Processes can be
            // filled from here. An error or a result of any other type leaves the list empty.
            _backgroundWorker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
            {
                // Dropping the worker here means the next call creates a new one and attaches its
                // handlers once.
                IsLoading = false;
                _backgroundWorker!.Dispose();
                _backgroundWorker = null;
                if (e.Error == null && e.Result is List<ProcessDetailsWithIcon> processes)
                {
                    foreach (ProcessDetailsWithIcon process in processes)
                    {
                        Processes.Add(process);
                    }
                }
            };

            _backgroundWorker!.RunWorkerAsync();
        }
    }
}
