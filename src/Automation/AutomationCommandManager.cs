/*
 * Maps automation commands to UI actions. The single-argument entry point first closes open modals
 * and dialogs. Then, per command, it publishes Prism events to open primary or secondary modals,
 * requests region navigation, starts scans, or shows a message box. Several panels open only when
 * a tamper-protection check, made through the policies and dialog services, returns false. The
 * overload that takes arguments forwards to that path when none are given, and otherwise handles
 * only notification triggering. For that, it finds a notification constructor tagged for the
 * target by reflection, builds its arguments from setup attributes matched to parameter names, and
 * adds the result to the notifications manager.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;

using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;

using Draberia.Protection.Interop;

using PelvaZo.Core.Enums;
using PelvaZo.Core.Events;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Events.Dialogs;
using PelvaZo.Extensions;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Notifications;
using PelvaZo.Services.Interfaces;

using Microsoft.Extensions.Logging;

using static PelvaZo.Core.Policies.PolicyEnums.Tamper;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Automation;

/// <summary>
/// All collaborators arrive through the constructor and are held in read-only fields, and the class
/// keeps no other state, so each call depends only on the command and arguments passed in.
/// </summary>
public class AutomationCommandManager : IAutomationCommandManager
{
    private readonly IEventAggregator _eventAggregator;
    private readonly IRegionManager _regionManager;
    private readonly IDialogService _dialogService;
    private readonly IScanService _scanService;
    private readonly IHistoryService _historyService;
    private readonly IPoliciesService _policiesService;
    private readonly IAmplitudeService _amplitudeService;
    private readonly INotificationsManager _notificationsManager;
    private readonly ILogger<AutomationCommandManager> _logger;

    public AutomationCommandManager(
        IEventAggregator eventAggregator,
        IRegionManager regionManager,
        IDialogService dialogService,
        IScanService scanService,
        IHistoryService historyService, 
        IPoliciesService policiesService, 
        IAmplitudeService amplitudeService,
        INotificationsManager notificationsManager,
        ILoggerFactory loggerFactory)
    {
        this._eventAggregator = eventAggregator;
        this._regionManager = regionManager;
        this._dialogService = dialogService;
        this._scanService = scanService;
        this._historyService = historyService;
        this._policiesService = policiesService;
        this._amplitudeService = amplitudeService;
        this._notificationsManager = notificationsManager;
        // Only the factory is taken from the caller; the logger is created here with this type as
        // its category.
        this._logger = loggerFactory.CreateLogger<AutomationCommandManager>();
    }

    /// <summary>
    /// The three close events are published on every call, so any command leaves earlier modals and
    /// dialogs closed, even one that then opens nothing because a lock check fails or there is no
    /// scan history.
    /// </summary>
    public void ExecuteAutomationCommand(AutomationCommand automationCommand)
    {
        // Close existing modals 
        _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        _eventAggregator.GetEvent<ClosePrimaryModalEvent>().Publish();
        _eventAggregator.GetEvent<CloseDialogsEvent>().Publish();

        // Any value without a case falls to the default message box, and that includes
        // TriggerNotification when it reaches here from the argument-less overload.
        switch (automationCommand)
        {
            case AutomationCommand.ShowAllowlist:
                // The panel opens only when the tamper-protection check returns false; on true
                // nothing is published here. The exclusion settings command below is gated by the
                // same allow-list lock.
                if (!UICommon.TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)UICommon.TamperProtectionArea.AllowList))
                {
                    _eventAggregator.GetEvent<DisplayPrimaryModalEvent>()
                        .Publish(PrimaryModalType.AllowList);
                    _eventAggregator.GetEvent<DisplaySecondaryModalEvent>()
                        .Publish(SecondaryModalType.AllowList_SelectType);
                }
                break;
            case AutomationCommand.ShowScannerScheduler:
                // The lock is checked with the HKLM registry mask; when it passes, the scanner
                // modal opens directly on its schedule tab and the schedule-scan secondary modal
                // is published after it.
                if (!UICommon.TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)UICommon.TamperProtectionMask.Registry_HKLM))
                {
                    _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.Scanner,
                        new NavigationParameters
                        {
                            { "tab", ScannerTab.ScanScheduler },
                        }
                    );
                    _eventAggregator.GetEvent<DisplaySecondaryModalEvent>()
                        .Publish(SecondaryModalType.ScheduleScan);
                }
                break;
            case AutomationCommand.ShowScanner:
                // Records an analytics event before opening the scanner; this command starts no
                // scan itself and only shows the status tab.
                _amplitudeService.AddEvent("Start Scan", new AmplitudeEventProperties
                {
                    Source = "ContextMenu",
                    ScanTrigger = "manual",
                    ScanType = "custom"
                });
                _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.Scanner,
                    new NavigationParameters
                    {
                        { "tab", ScannerTab.ScanStatus },
                    }
                );
                break;
            case AutomationCommand.ScanCustom:
                // The scan is started before the modal is published, so the status tab opens after
                // the scan has been requested; custom and quick scans differ only in the scan type
                // passed to GetScanParameters.
                _scanService.StartScan(_scanService.GetScanParameters(_ScanType.ScanType_Custom));
                _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.Scanner,
                    new NavigationParameters
                    {
                        { "tab", ScannerTab.ScanStatus },
                    }
                );
                break;
            case AutomationCommand.ScanQuick:
                _scanService.StartScan(_scanService.GetScanParameters(_ScanType.ScanType_Flash));
                _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.Scanner,
                    new NavigationParameters
                    {
                        { "tab", ScannerTab.ScanStatus },
                    }
                );
                break;
            case AutomationCommand.ScanActivation:
                _eventAggregator.GetEvent<DisplaySecondaryModalEvent>()
                    .Publish(SecondaryModalType.ActivateSubscription);
                break;
            case AutomationCommand.ShowDashboard:
                // Points the content, header and navigation bar regions at the dashboard layout,
                // then publishes the navigation event with the dashboard parameter; ShowSettings
                // repeats this pattern with SettingsView.
                _regionManager.RequestNavigate("MainWindowContentRegion", "DashboardView");
                _regionManager.RequestNavigate("MainHeaderRegion", "MainHeaderView");
                _regionManager.RequestNavigate("NavigationBarRegion", "MainNavigationBarView");
                _eventAggregator.GetEvent<MainContentRegionNavigationRequested>().Publish(IMainContentRegionNavigationParams.Dashboard);
                break;
            case AutomationCommand.ShowExclusionSettings:
                // This case checks the Exclusions area mask and, when unlocked, opens the same
                // AllowList primary modal as ShowAllowlist, but without the select-type secondary
                // modal.
                if (!UICommon.TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)TamperProtectionAreaMask.Exclusions))
                {
                    _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.AllowList);
                }
                break;
            case AutomationCommand.ShowDeviceHealth:
                _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.DeviceSummary);
                break;

            case AutomationCommand.ShowDuplicateInstallDialog:
                MessageBox.Show(
                    $"Can't implement '--{automationCommand}' until we have sufficient Iris support",
                    "RENROBEX test automation TODO");
                break;
            case AutomationCommand.ShowInstallationSummary:
                // ShowDeviceHealth and ShowInstallationSummary both open the DeviceSummary modal,
                // with no parameters.
                _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.DeviceSummary);
                break;
            case AutomationCommand.ShowProtectionDetectionHistory:
                // Gated by the Quarantine mask; when unlocked, detection history opens on its
                // quarantined-items tab.
                if (!UICommon.TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)TamperProtectionAreaMask.Quarantine))
                {
                    _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.DetectionHistory,
                    new NavigationParameters
                    {
                        { "tab", DetectionHistoryTab.QuarantinedItems },
                    });
                }
                break;
            case AutomationCommand.ShowScannerScanReports:
                // The scan-reports tab is gated by the HKCR registry mask, while the scheduler
                // uses the HKLM mask.
                if (!UICommon.TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)UICommon.TamperProtectionMask.Registry_HKCR))
                {
                    _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.Scanner,
                    new NavigationParameters
                    {
                        { "tab", ScannerTab.ScanReports },
                    });
                }
                break;
            case AutomationCommand.ShowScannerScanResults:
                // This needs at least one history report, or a message box is shown instead. The
                // scanner modal opens with no tab parameter, and its inner region is then pointed
                // at the results view.
                if (_historyService.Reports.Any())
                {
                    _eventAggregator.GetEvent<DisplayPrimaryModalEvent>()
                        .Publish(PrimaryModalType.Scanner);
                    _regionManager.RequestNavigate("ScannerContentRegion", "ScanResultsView");
                }
                else
                {
                    MessageBox.Show("Can't show scan results, no scan history", "Draberia");
                }

                break;
            case AutomationCommand.ShowScannerView:
                _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.Scanner);
                break;
            case AutomationCommand.ShowSettings:
                if (!UICommon.TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)UICommon.TamperProtectionArea.Preferences))
                {
                    _regionManager.RequestNavigate("MainWindowContentRegion", "SettingsView");
                    _regionManager.RequestNavigate("MainHeaderRegion", "MainHeaderView");
                    _regionManager.RequestNavigate("NavigationBarRegion", "MainNavigationBarView");
                    _eventAggregator.GetEvent<MainContentRegionNavigationRequested>()
                        .Publish(IMainContentRegionNavigationParams.Settings(SettingsPage.General));
                }
                break;
            case AutomationCommand.ShowTheatSummary:
                // With history present, the scanner opens on the status tab at the Select page,
                // and the nested NavigationParameters are passed as one value under
                // pageNavigationParameters, carrying showScanReport set to true.
                if (_historyService.Reports.Any())
                {
                    _eventAggregator.GetEvent<DisplayPrimaryModalEvent>()
                        .Publish(PrimaryModalType.Scanner,
                            new NavigationParameters
                            {
                                { "tab", ScannerTab.ScanStatus },
                                { "scannerPage", ScannerEnums.ScannerPage.Select },
                                {
                                    "pageNavigationParameters",
                                    new NavigationParameters
                                    {
                                        { "showScanReport", true }
                                    }
                                }
                            }
                        );
                }
                else
                {
                    MessageBox.Show("Can't show summary, no scan history", "Draberia");
                }

                break;
            case AutomationCommand.ShowTrialSummary:
                MessageBox.Show(
                    $"Can't implement '--{automationCommand}' until/unless we have a trial summary screen to display",
                    "RENROBEX test automation TODO");
                break;
            case AutomationCommand.ShowToastAuto:
                // This opens the same activation modal as ScanActivation; the only difference is
                // the wasAutoActivated parameter set to true.
                _eventAggregator.GetEvent<DisplaySecondaryModalEvent>()
                    .Publish(SecondaryModalType.ActivateSubscription, new NavigationParameters {
                        { "wasAutoActivated", true }
                    });
                break;
            default:
                MessageBox.Show("Unrecognized command.", "Draberia");
                break;
        }
    }

    /// <summary>
    /// Null or empty args take the plain path, including its modal closing. With arguments, only
    /// TriggerNotification is accepted, and no modals are closed first.
    /// </summary>
    public void ExecuteAutomationCommand(AutomationCommand command, params object[] args) 
    {
        if (args == null || args.Length == 0) {
            ExecuteAutomationCommand(command);
            return;
        }

        // Any other command given with arguments throws rather than being ignored.
        if (command != AutomationCommand.TriggerNotification)
            throw new ArgumentOutOfRangeException(nameof(command), command, null);

        // Only the first argument is read and further ones are ignored; if the first is not a
        // NotificationAutomationTarget, the call does nothing.
        var parameter = args[0];
            
        if (parameter is NotificationAutomationTarget target) 
        {
            // Reflection and constructor failures, such as a constructor argument left unsupplied,
            // are caught and logged as warnings, so the automation caller never sees an exception
            // from this step.
            try 
            {
                ExecuteNotificationAutomationCommand(target);
            } 
            catch (Exception ex) 
            {
                _logger.Warning(ex, $"Failed to trigger notification for argument [{parameter}]");
            }
        }
    }

    /// <summary>
    /// Builds a notification for the target and queues it: it finds a tagged constructor, assembles
    /// the constructor's arguments from setup attributes, invokes it, and hands the result to the
    /// notifications manager.
    /// </summary>
    private void ExecuteNotificationAutomationCommand(NotificationAutomationTarget target) 
    {
        // Find the notification
        var interfaceType = typeof(IRawNotification);
        // Scans only the assembly that declares the notification interface; classes in other
        // assemblies are never found, nor types that do not load (WPF ones where WPF is missing).
        var founds = PelvaZo.Data.AppDbContext.LoadableTypes(typeof(PelvaZo.Services.Dto.Notifications.IRawNotification).Assembly)
            .Where(type => type.IsClass && interfaceType.IsAssignableFrom(type))
            .ToList()
            .SelectMany(x => x.GetConstructors())
            .Select(x => (x, x.GetCustomAttribute<AutomationNotificationTargetAttribute>()))
            .Where(x => x.Item2 is not null && x.Item2.Targets.Contains(target))
            .Select(x => x.x);

        // Search the first one containing our target
        var ctor = founds.FirstOrDefault();
        // ctor is null when no class in the scanned assembly has a public instance constructor
        // whose target attribute lists this target, and then nothing is created or logged. If
        // several constructors match, the first in reflection order is used, and that order is not
        // guaranteed.
        if (ctor is null) 
        {
            return;
        }

        // Find the things to inject for the construction
        var ctorParameters = ctor.GetCustomAttributes<AutomationNotificationSetupParameterAttribute>()
            .Where(x => x.Targets.Contains(target) || x.Targets.Length == 0)
            .ToList(); // Copy of the parameters

        
        // Nothing to do (we don't call parameterless constructor because __automation command will always have parameters)
        if (!ctorParameters.Any())
        {
            return;
        }
            
        // Each constructor parameter name is paired with its position, so attribute values can
        // later be placed in declaration order. An attribute with an empty Targets array applies
        // to every target.
        var expectedInputParameters = ctor.GetParameters().Select((param, index) => (param.Name, index));

        // Joins attributes to parameters by name, ignoring case, then sorts by parameter index.
        // For a constructor (string title, int count) with attributes named Count and TITLE, the
        // join yields (1, count value) and (0, title value), sorted to [title value, count value].
        // An attribute naming no parameter is dropped. A parameter with no attribute leaves the
        // array short, so Invoke throws TargetParameterCountException, which the public overload
        // catches.
        var arguments = ctorParameters.Join(expectedInputParameters, attr => attr.Name, pair => pair.Name,
            (attr, pair) => (pair.index, attr.GetValue()), StringComparer.InvariantCultureIgnoreCase)
            .OrderBy(x => x.index)
            .Select(x => x.Item2)
            .ToArray();

        // Create the notification
        if (ctor.Invoke(arguments) is IRawNotification notification) 
        {
            // The declaring type implements IRawNotification and Invoke returns a new instance, so
            // this test always passes and only serves as the cast.
            _notificationsManager.Add(notification);
        }
    }
}
