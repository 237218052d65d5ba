/*
 * Drives an expired subscription screen inside the secondary modal. The account command opens a
 * renew link in the browser and sets MyAccountOpened. The back command only clears that flag,
 * which lets the view switch between its two states. Activate swaps the secondary modal region to
 * the activation view, and close publishes the event that closes the secondary modal. KeepAlive is
 * false, so each visit gets a new instance with the flag cleared.
 */
using PelvaZo.Core.Extensions;
using PelvaZo.Core.Interfaces;
using PelvaZo.Events;
using PelvaZo.Extensions;
using Prism.Mvvm;
using PelvaZo.Services;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;

namespace PelvaZo.ViewModels;

public class SubscriptionExpiredViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
{
    readonly IEventAggregator _eventAggregator;
    readonly IRegionManager _regionManager;
    readonly ILicenseService _licenseService;
    readonly IOSFacilities _osFacilities;
    readonly ICustomizationService _customizationService;
    DelegateCommand<string> _myAccountCommand;
    DelegateCommand<string> _activateSubscriptionCommand;
    DelegateCommand<string> _backCommand;
    DelegateCommand<string> _closeCommand;
    /// <summary>
    /// False until the account link is opened. Back sets it false again.
    /// </summary>
    bool _myAccountOpened;

    public SubscriptionExpiredViewModel(IEventAggregator eventAggregator, IRegionManager regionManager, ILicenseService licenseService, IOSFacilities osFacilities, ICustomizationService customizationService)
    {
        _eventAggregator = eventAggregator;
        _regionManager = regionManager;
        _licenseService = licenseService;
        _osFacilities = osFacilities;
        _customizationService = customizationService;
    }
    public DelegateCommand<string> MyAccountCommand
    {
        get { return _myAccountCommand = _myAccountCommand ?? new DelegateCommand<string>(OnMyAccountCommand); }
    }
    public DelegateCommand<string> ActivateSubscriptionCommand
    {
        get { return _activateSubscriptionCommand = _activateSubscriptionCommand ?? new DelegateCommand<string>(OnActivateSubscriptionCommand); }
    }
    public DelegateCommand<string> BackCommand
    {
        get { return _backCommand = _backCommand ?? new DelegateCommand<string>(OnBackCommand); }
    }
    public DelegateCommand<string> CloseCommand
    {
        get { return _closeCommand = _closeCommand ?? new DelegateCommand<string>(OnCloseCommand); }
    }

    /// <summary>
    /// False lets the region drop this instance when it navigates away.
    /// </summary>
    public bool KeepAlive
    {
        get { return false; }
    }

    public bool MyAccountOpened
    {
        get { return _myAccountOpened; }
        set
        {
            SetProperty(ref _myAccountOpened, value);
        }
    }

    #region INavigationAware
    public void OnNavigatedTo(NavigationContext navigationContext) { }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext) { }
    #endregion

    void OnMyAccountCommand(string automationId)
    {
        // This fallback is used when the customized renew link is null or empty.
        Uri defaultUri = new Uri("https://account.example");
        // The InstallerMain customizations get the license service's renew link and may replace
        // it. Only a non-empty result overrides the fallback.
        string renewLinkUri = _customizationService.GetCustomizations(CustomizableModule.InstallerMain).GetCustomizedRenewLink(_licenseService.RenewLink);
        if (!string.IsNullOrEmpty(renewLinkUri))
        {
            // A non-empty string that is not an absolute URI makes the Uri constructor throw, so
            // the browser never opens and the flag stays false.
            defaultUri = new Uri(renewLinkUri);
        }
        _osFacilities.OpenUrl(defaultUri);
        // The flag is set only after OpenUrl returns.
        MyAccountOpened = true;
    }

    void OnActivateSubscriptionCommand(string automationId)
    {
        // The activation view replaces this one in the same secondary modal region.
        _regionManager.RequestNavigate(RegionNames.MainWindowSecondaryModalRegion, "ActivateSubscriptionView");
    }

    void OnBackCommand(string automationId)
    {
        // No navigation happens here; only the view's state flips back.
        MyAccountOpened = false;
    }

    void OnCloseCommand(string automationId)
    {
        _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
    }
}
