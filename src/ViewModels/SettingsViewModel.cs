/*
 * Hosts the settings shell, which switches the inner "SettingsRegion" between five settings pages,
 * each guarded by its own tamper-protection area. On arrival it logs an analytics event and
 * subscribes to premium-license changes. It then opens the page named by the "page" navigation
 * parameter if that area is unlocked, otherwise the first unlocked page in a fixed order. On
 * leaving it logs again, unsubscribes and removes the active view from the region.
 * SettingsNavigationPage records the page last navigated to.
 */
using System.Linq;
using PelvaZo.Core.Enums;
using PelvaZo.Extensions;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using PelvaZo.UICommon;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace PelvaZo.ViewModels;

public class SettingsViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
{
    private readonly IRegionManager _regionManager;
    private readonly IPoliciesService _policiesService;
    private readonly IDialogService _dialogService;
    private readonly IAmplitudeService _amplitudeService;
    private readonly ICustomizationService _customizationService;
    private readonly ILicenseService _licenseService;

    private DelegateCommand? _generalPageCommand;
    private DelegateCommand? _scanAndDetectionsPageCommand;
    private DelegateCommand? _protectionPageCommand;
    private DelegateCommand? _vpnPageCommand;
    private DelegateCommand? _notificationPageCommand;

    public SettingsViewModel(IRegionManager regionManager, IPoliciesService policiesService, IDialogService dialogService, IAmplitudeService amplitudeService, ICustomizationService customizationService, ILicenseService licenseService)
    {
        _regionManager = regionManager;
        _policiesService = policiesService;
        _dialogService = dialogService;
        _amplitudeService = amplitudeService;
        _customizationService = customizationService;
        _licenseService = licenseService;
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        _amplitudeService.AddEvent("Show Settings", null);
        // Paired with the removal in OnNavigatedFrom, so each visit adds exactly one handler and
        // the service does not keep a departed instance subscribed.
        _licenseService.LicenseStatePremiumChanged += OnLicenseStatePremiumChanged;

        // A null context or an absent "page" parameter falls back to General.
        if (navigationContext == null || !navigationContext.Parameters.TryGetValue("page", out SettingsPage startPage))
        {
            startPage = SettingsPage.General;
        }

        var protectedAreas = _policiesService.ProtectedAreas;
        // ProtectedAreas is read once and checked for the requested page only. A locked page
        // breaks out of the switch to the fallback. For example, a request for VPN with the VPN
        // area locked and Preferences unlocked opens General.
        switch (startPage)
        {
            case SettingsPage.General:
                if (!TamperProtectionUtils.IsTamperLock((uint)TamperProtectionArea.Preferences, protectedAreas))
                {
                    ExecuteGeneralPageCommand();
                    return;
                }
                break;

            case SettingsPage.ScansDetections:
                if (!TamperProtectionUtils.IsTamperLock((uint)TamperProtectionArea.PreferencesScans, protectedAreas))
                {
                    ExecuteScanAndDetectionsPageCommand();
                    return;
                }
                break;

            case SettingsPage.Protection:
                if (!TamperProtectionUtils.IsTamperLock((uint)TamperProtectionArea.PreferencesHardening, protectedAreas))
                {
                    ExecuteProtectionPageCommand();
                    return;
                }
                break;

            case SettingsPage.VPN:
                if (!TamperProtectionUtils.IsTamperLock((uint)TamperProtectionArea.PreferencesVPN, protectedAreas))
                {
                    ExecuteVPNPageCommand();
                    return;
                }
                break;

            case SettingsPage.Notification:
                if (!TamperProtectionUtils.IsTamperLock((uint)TamperProtectionArea.PreferencesNotifications, protectedAreas))
                {
                    ExecuteNotificationPageCommand();
                    return;
                }
                break;

            default:
                break;
        }

        // If every area is locked, no navigation happens and SettingsNavigationPage keeps its
        // previous value.
        NavigateToFirstAllowedRegion();
    }

    public bool IsNavigationTarget(NavigationContext navigationContext) => true;
    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
        _amplitudeService.AddEvent("Close Settings", null);
        _licenseService.LicenseStatePremiumChanged -= OnLicenseStatePremiumChanged;
        // Clears the inner region, so the next arrival starts from the navigation chosen in
        // OnNavigatedTo.
        _regionManager.RemoveActiveViewByRegionName("SettingsRegion");
    }

    private SettingsPage _settingsNavigationPage;

    public SettingsPage SettingsNavigationPage
    {
        get => _settingsNavigationPage;
        set => SetProperty(ref _settingsNavigationPage, value);
    }

    public bool KeepAlive => false;

    public DelegateCommand GeneralPageCommand => _generalPageCommand ??= new DelegateCommand(ExecuteGeneralPageCommand);

    public DelegateCommand ScanAndDetectionsPageCommand => _scanAndDetectionsPageCommand ??= new DelegateCommand(ExecuteScanAndDetectionsPageCommand);

    public DelegateCommand ProtectionPageCommand => _protectionPageCommand ??= new DelegateCommand(ExecuteProtectionPageCommand);

    public DelegateCommand VPNPageCommand => _vpnPageCommand ??= new DelegateCommand(ExecuteVPNPageCommand);

    public DelegateCommand NotificationPageCommand => _notificationPageCommand ??= new DelegateCommand(ExecuteNotificationPageCommand);

    /// <summary>
    /// Hidden when the VPN module carries the NoShow customization. The value is recomputed on
    /// every read and announced again on license changes.
    /// </summary>
    public bool ShowVpnSettings => !_customizationService.GetCustomizations(CustomizableModule.VPN).Contains(CustomizationType.NoShow);

    private void ExecuteGeneralPageCommand()
    {
        // Each page command returns without navigating when TamperProtectionLock returns true. The
        // selected page is recorded only after the navigation request.
        if (TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)TamperProtectionArea.Preferences))
        {
            return;
        }

        _regionManager.RequestNavigate("SettingsRegion", "GeneralSettingsView");
        SettingsNavigationPage = SettingsPage.General;
    }

    private void ExecuteScanAndDetectionsPageCommand()
    {
        if (TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)TamperProtectionArea.PreferencesScans))
        {
            return;
        }

        _regionManager.RequestNavigate("SettingsRegion", "ScanAndDetectionsSettingsView");
        SettingsNavigationPage = SettingsPage.ScansDetections;
    }

    private void ExecuteProtectionPageCommand()
    {
        if (TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)TamperProtectionArea.PreferencesHardening))
        {
            return;
        }

        _regionManager.RequestNavigate("SettingsRegion", "ProtectionSettingsView");
        SettingsNavigationPage = SettingsPage.Protection;
    }

    private void ExecuteVPNPageCommand()
    {
        if (TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)TamperProtectionArea.PreferencesVPN))
        {
            return;
        }

        _regionManager.RequestNavigate("SettingsRegion", "VPNSettingsView");
        SettingsNavigationPage = SettingsPage.VPN;
    }

    private void ExecuteNotificationPageCommand()
    {
        if (TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)TamperProtectionArea.PreferencesNotifications))
        {
            return;
        }

        _regionManager.RequestNavigate("SettingsRegion", "NotificationSettingsView");
        SettingsNavigationPage = SettingsPage.Notification;
    }

    /// <summary>
    /// Tries General, Scans, Protection, VPN, then Notifications. The chosen command consults
    /// TamperProtectionLock again before navigating.
    /// </summary>
    private void NavigateToFirstAllowedRegion()
    {
        var protectedAreas = _policiesService.ProtectedAreas;
        if (!TamperProtectionUtils.IsTamperLock((uint)TamperProtectionArea.Preferences, protectedAreas))
        {
            ExecuteGeneralPageCommand();
        }
        else if (!TamperProtectionUtils.IsTamperLock((uint)TamperProtectionArea.PreferencesScans, protectedAreas))
        {
            ExecuteScanAndDetectionsPageCommand();
        }
        else if (!TamperProtectionUtils.IsTamperLock((uint)TamperProtectionArea.PreferencesHardening, protectedAreas))
        {
            ExecuteProtectionPageCommand();
        }
        else if (!TamperProtectionUtils.IsTamperLock((uint)TamperProtectionArea.PreferencesVPN, protectedAreas))
        {
            ExecuteVPNPageCommand();
        }
        else if (!TamperProtectionUtils.IsTamperLock((uint)TamperProtectionArea.PreferencesNotifications, protectedAreas))
        {
            ExecuteNotificationPageCommand();
        }
    }

    /// <summary>
    /// The license state argument is ignored. Only the VPN visibility binding is refreshed.
    /// </summary>
    private void OnLicenseStatePremiumChanged(Draberia.Protection.Interop._LicenseStateEnum licenseState)
    {
        RaisePropertyChanged(nameof(ShowVpnSettings));
    }
}
