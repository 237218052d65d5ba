/*
 * Backs a dialog where the user types either a license key or a code and activates it. The text is
 * trimmed on set, and WPF's IDataErrorInfo validation calls the indexer for it. That call
 * refreshes the Activate command and returns a translated error for non-empty text that passes
 * neither format check. Activating first navigates the secondary modal region to the result view,
 * then hands the text to the license service with the matching redeem method. The help commands
 * open fixed pages and log a telemetry event whose source ends in the button's automation id,
 * while Back navigates the same region to the subscription view.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PelvaZo.Core.Extensions;
using PelvaZo.Core.Interfaces;
using Draberia.Protection.Interop;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using TranslationService = PelvaZo.Services.TranslationService;

namespace PelvaZo.ViewModels;

public class ActivateLicenseKeyOrMBCodeViewModel : BindableBase, IDataErrorInfo, INavigationAware, IRegionMemberLifetime
{
    private readonly IRegionManager _regionManager;
    private readonly ILicenseService _licenseService;
    private readonly IOSFacilities _osFacilities;
    private readonly ICustomizationService _customizationService;
    private readonly IAmplitudeService _amplitudeService;
    private DelegateCommand<string> _activateCommand;
    private DelegateCommand<string> _findLicenseKeyCommand;
    private DelegateCommand<string> _activationHelpCommand;
    private DelegateCommand<string> _whatIsMbCodeCommand;
    private DelegateCommand<string> _backCommand;
    private string _licenseKeyOrMbCode;
    private bool _isAffiliate;

    public ActivateLicenseKeyOrMBCodeViewModel(
        IRegionManager regionManager,
        ILicenseService licenseService,
        IOSFacilities osFacilities,
        ICustomizationService customizationService,
        IAmplitudeService amplitudeService)
    {
        _licenseService = licenseService;
        _regionManager = regionManager;
        _osFacilities = osFacilities;
        _customizationService = customizationService;
        _amplitudeService = amplitudeService;
    }

    /// <summary>
    /// Created on first access and cached. ObservesCanExecute ties enablement to CanActivate, but
    /// CanActivate is computed and this class raises no change notification for it, so the
    /// indexer's RaiseCanExecuteChanged call is what re-evaluates it as the text changes.
    /// </summary>
    public DelegateCommand<string> ActivateCommand =>
        _activateCommand ??= new DelegateCommand<string>(OnActivateCommand)
            .ObservesCanExecute(() => CanActivate);

    public DelegateCommand<string> FindLicenseKeyCommand =>
        _findLicenseKeyCommand ??= new DelegateCommand<string>(OnFindLicenseKeyCommand);

    public DelegateCommand<string> ActivationHelpCommand =>
        _activationHelpCommand ??= new DelegateCommand<string>(OnActivationHelpCommand);

    public DelegateCommand<string> WhatIsMBCodeCommand =>
        _whatIsMbCodeCommand ??= new DelegateCommand<string>(OnWhatIsMBCodeCommand);

    public DelegateCommand<string> BackCommand =>
        _backCommand ??= new DelegateCommand<string>(OnBackCommand);

    /// <summary>
    /// False tells Prism to remove this view from its region when it is deactivated instead of
    /// keeping it for reuse.
    /// </summary>
    public bool KeepAlive => false;

    public string LicenseKeyOrMBCode
    {
        get => _licenseKeyOrMbCode;
        // Trims before storing, so ' ABC ' and 'ABC' validate and activate alike; SetProperty
        // raises a change notification only when the trimmed value differs from the stored one.
        set => SetProperty(ref _licenseKeyOrMbCode, value.Trim());
    }

    public bool IsValidLicenseKey => LicenseKeyOrMBCode.IsValidLicenseKey();

    public bool IsValidMBCode => LicenseKeyOrMBCode.IsValidMBCode();

    /// <summary>
    /// Activation is enabled when the text matches either format; the indexer, by contrast, reports
    /// no error for empty text.
    /// </summary>
    public bool CanActivate => IsValidLicenseKey || IsValidMBCode;

    public bool IsAffiliate
    {
        get => _isAffiliate;
        set => SetProperty(ref _isAffiliate, value);
    }

    public string Error => null;

    /// <summary>
    /// Called by WPF binding validation with a property name. Only LicenseKeyOrMBCode is validated;
    /// empty text yields no message, so a blank field shows no error while Activate stays governed
    /// by CanActivate.
    /// </summary>
    public string this[string propertyName]
    {
        get
        {
            if (propertyName != nameof(LicenseKeyOrMBCode)) return null;
            // Refreshes the command's enabled state each time validation runs; the
            // null-conditional covers the case where the command has not been created yet.
            _activateCommand?.RaiseCanExecuteChanged();

            if (!string.IsNullOrEmpty(LicenseKeyOrMBCode) && !IsValidLicenseKey && !IsValidMBCode)
            {
                return TranslationService.GetValue("InvalidLicenseKeyOrMBCode");
            }

            return null;
        }
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        // The flag is only overwritten when the parameter is present; otherwise IsAffiliate keeps
        // the value it already held.
        if (navigationContext.Parameters.TryGetValue("isAffiliate", out bool isAffiliate))
        {
            IsAffiliate = isAffiliate;
        }
    }

    /// <summary>
    /// Returning true lets Prism reuse an existing instance of this view for a navigation request
    /// to it.
    /// </summary>
    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    private void OnActivateCommand(string automationId)
    {
        // Navigation to the result view is requested before activation starts, and IsAffiliate is
        // passed on as forcedKeyActivation. If the text passes both checks, the license-key branch
        // wins.
        _regionManager.RequestNavigate(
            "MainWindowSecondaryModalRegion",
            "ActivationResultView", new NavigationParameters { { "forcedKeyActivation", IsAffiliate } });

        if (IsValidLicenseKey)
        {
            _licenseService.ActivateV2(LicenseKeyOrMBCode, _LicenseRedeemMethod.LRM_LicenseKey);
        }
        else if (IsValidMBCode)
        {
            // The first three characters are dropped before the code is sent, so 'XYZ123456' would
            // be sent as '123456'.
            var mbCode = LicenseKeyOrMBCode.Remove(0, 3);
            _licenseService.ActivateV2(mbCode, _LicenseRedeemMethod.LRM_LicenseCode);
        }
    }

    private void OnFindLicenseKeyCommand(string automationId)
    {
        // The page depends on which of two string customizations is active, checked in that order;
        // with neither, no page opens and no telemetry is sent.
        var customizations = _customizationService.GetCustomizations(CustomizableModule.Strings);
        var url = customizations.Contains(CustomizationType.PUPDefaultSettingAOLConsumer)
            ? "https://links.vendor.example/partner-a-subscriptions"
            : customizations.Contains(CustomizationType.PUPDefaultSettingYahoo)
                ? "https://links.vendor.example/partner-b-subscriptions"
                : string.Empty;

        if (!string.IsNullOrEmpty(url))
        {
            _osFacilities.OpenUrl(new System.Uri(url));
            SendTelemetry(automationId);
        }
    }

    private void OnActivationHelpCommand(string automationId)
    {
        _osFacilities.OpenUrl(new System.Uri("https://links.vendor.example/activation-help"));
        SendTelemetry(automationId);
    }

    private void OnWhatIsMBCodeCommand(string automationId)
    {
        _osFacilities.OpenUrl(new System.Uri(" https://links.vendor.example/code-help "));
        SendTelemetry(automationId);
    }

    private void OnBackCommand(string automationId)
    {
        _regionManager.RequestNavigate("MainWindowSecondaryModalRegion", "ActivateSubscriptionView");
    }

    /// <summary>
    /// Every help command reports the same event name and only Source differs, so an automationId
    /// of 'Help' gives 'dialogActivateLicenseKeyOrMBCode.Help'.
    /// </summary>
    private void SendTelemetry(string buttonId)
    {
        _amplitudeService.AddEvent("Launch KBA", new AmplitudeEventProperties
        {
            Source =  $"dialogActivateLicenseKeyOrMBCode.{buttonId}",
        });
    }
}
