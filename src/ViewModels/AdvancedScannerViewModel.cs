/*
 * Backs a modal that starts a quick scan, opens the custom scan setup or shows a premium upsell,
 * reaching the rest of the app only through services and published modal events. Each command
 * receives the view's automation ID, but only the quick scan uses it, for telemetry.
 */
using Draberia.Protection.Interop;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System.Linq;

namespace PelvaZo.ViewModels;

public class AdvancedScannerViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
{
    private readonly IEventAggregator _eventAggregator;
    private readonly ILicenseService _licenseService;
    private readonly IAmplitudeService _amplitudeService;
    private readonly IScanService _scanService;
    private readonly ICustomizationService _customizationService;

    /// <summary>
    /// Telemetry prefix. The quick scan event joins it with the automation ID, so "btnQuick" gives
    /// "dialogAdvancedScanner.btnQuick", while the upsell passes the prefix alone as
    /// navigationSource.
    /// </summary>
    private string _rootTelemetry = "dialogAdvancedScanner";

    public AdvancedScannerViewModel(IEventAggregator eventAggregator, ILicenseService licenseService, IAmplitudeService amplitudeService, IScanService scanService, ICustomizationService customizationService)
    {
        _eventAggregator = eventAggregator;
        _licenseService = licenseService;
        _amplitudeService = amplitudeService;
        _scanService = scanService;
        _customizationService = customizationService;
    }

    private DelegateCommand<string>? _closeCommand;
    public DelegateCommand<string> CloseCommand
        => _closeCommand ?? (_closeCommand = new DelegateCommand<string>(CloseClicked));

    private DelegateCommand<string>? _quickScanCommand;
    public DelegateCommand<string> QuickScanCommand
        => _quickScanCommand ?? (_quickScanCommand = new DelegateCommand<string>(OnQuickScanCommand));

    private DelegateCommand<string>? _customScanCommand;
    public DelegateCommand<string> CustomScanCommand
        => _customScanCommand ?? (_customScanCommand = new DelegateCommand<string>(OnCustomScanCommand));

    private DelegateCommand<string>? _premiumUpsellCommand;
    public DelegateCommand<string> PremiumUpsellCommand
        => _premiumUpsellCommand ?? (_premiumUpsellCommand = new DelegateCommand<string>(ExecutePremiumUpsellCommand));

    /// <summary>
    /// Read from the license service on each get with no change notice, so a later license change
    /// is not pushed to the view.
    /// </summary>
    public bool IsUserLicensed
    {
        get { return _licenseService.HasPremiumFeatures; }
    }

    public bool IsTeams
    {
        // Recomputed from the branding customizations on each read, also without change
        // notification.
        get { return _customizationService.GetCustomizations(CustomizableModule.Branding).Contains(CustomizationType.IsTeamsUser); }
    }

    /// <summary>
    /// Prism removes this view from its region when it is navigated away from, so each opening gets
    /// a fresh instance.
    /// </summary>
    public bool KeepAlive => false;

    public void OnNavigatedTo(NavigationContext navigationContext) { }

    public bool IsNavigationTarget(NavigationContext navigationContext) => true;

    public void OnNavigatedFrom(NavigationContext navigationContext) { }

    private void CloseClicked(string automationId)
    {
        _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
    }

    private void OnQuickScanCommand(string automationId)
    {
        // Parameters come from the scan service for the quick type. The scan is started first,
        // then the event is logged and the modal closed.
        ScanParameters parameters = _scanService.GetScanParameters(_ScanType.Quick);
        _scanService.StartScan(parameters);

        _amplitudeService.AddEvent("Start Scan", new AmplitudeEventProperties
        {
            Source = _rootTelemetry + "." + automationId,
            ScanTrigger = "manual",
            ScanType = "quick",
        });
        _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
    }

    private void OnCustomScanCommand(string automationId)
    {
        // Requests the custom scan setup modal; this command publishes no close event of its own.
        _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(
            PelvaZo.Enums.Enums.SecondaryModalType.ConfigureCustomScan);
    }

    private void ExecutePremiumUpsellCommand(string automationId)
    {
        // Passes the premium-feature flag and this dialog's telemetry prefix to the upsell modal
        // as navigation parameters.
        _eventAggregator
            .GetEvent<DisplaySecondaryModalEvent>()
            .Publish(
                PelvaZo.Enums.Enums.SecondaryModalType.Upsell,
                new NavigationParameters
                {
                            { "isPremiumFeature", true },
                            { "navigationSource", _rootTelemetry},
                });
    }
}
