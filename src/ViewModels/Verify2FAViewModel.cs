/*
 * Collects a verification code and checks it through IDataErrorInfo. The verify command is enabled
 * only while the code is exactly six characters long. Verifying first shows the activation result
 * modal and then passes the code to the license service. Back returns the secondary modal region
 * to the activation view. KeepAlive is false, so every visit starts with an empty code.
 */
using PelvaZo.Core.Extensions;
using PelvaZo.Core.Interfaces;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using Prism.Mvvm;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.ComponentModel;

namespace PelvaZo.ViewModels;

public class Verify2FAViewModel : BindableBase, IDataErrorInfo, INavigationAware, IRegionMemberLifetime
{
    readonly IEventAggregator _eventAggregator;
    readonly IRegionManager _regionManager;
    readonly ILicenseService _licenseService;
    readonly IOSFacilities _osFacilities;
    DelegateCommand<string> _verifyEmailCommand;
    DelegateCommand<string> _issuesReceivingCodeCommand;
    DelegateCommand<string> _backCommand;
    string _authCode;
    public Verify2FAViewModel(IEventAggregator eventAggregator, IRegionManager regionManager, ILicenseService licenseService, IOSFacilities osFacilities)
    {
        _eventAggregator = eventAggregator;
        _licenseService = licenseService;
        _regionManager = regionManager;
        _osFacilities = osFacilities;
    }
    public DelegateCommand<string> VerifyEmailCommand
    {
        get
        {
            // ObservesCanExecute reacts to change notifications for IsValidCode. That property is
            // computed and never raises one, so the validation indexer calls
            // RaiseCanExecuteChanged to refresh the button.
            return _verifyEmailCommand = _verifyEmailCommand ?? new DelegateCommand<string>(OnVerifyEmailCommand).ObservesCanExecute(() => IsValidCode);
        }
    }
    public DelegateCommand<string> IssuesReceivingCodeCommand
    {
        get { return _issuesReceivingCodeCommand = _issuesReceivingCodeCommand ?? new DelegateCommand<string>(OnIssuesReceivingCodeCommand); }
    }
    public DelegateCommand<string> BackCommand
    {
        get { return _backCommand = _backCommand ?? new DelegateCommand<string>(OnBackCommand); }
    }

    public bool KeepAlive
    {
        get { return false; }
    }

    public string AuthCode
    {
        get
        {
            return _authCode;
        }
        set
        {
            // The value is trimmed before it is stored, so " 123456 " becomes "123456" and counts
            // as valid. Assigning null throws at Trim.
            SetProperty(ref _authCode, value.Trim());
        }
    }

    public bool IsValidCode
    {
#pragma warning disable IDE0075 // Simplify conditional expression
        // Only the length is checked, so any six characters pass, for example "abcdef".
        get { return string.IsNullOrEmpty(AuthCode) ? false : (AuthCode.Length == 6); }
#pragma warning restore IDE0075 // Simplify conditional expression
    }

    #region INavigationAware
    public void OnNavigatedTo(NavigationContext navigationContext) { }
    public bool IsNavigationTarget(NavigationContext navigationContext) { return true; }
    public void OnNavigatedFrom(NavigationContext navigationContext) { }
    #endregion
    #region IDataErrorInfo
    /// <summary>
    /// A null Error means there is never an object-level error, only per-property ones.
    /// </summary>
    public string Error => null;
    public string this[string propertyName]
    {
        get
        {
            switch (propertyName)
            {
                case nameof(AuthCode):
                    // Binding validation queries this indexer for AuthCode, and that query
                    // refreshes the command's enabled state. The null-conditional call skips the
                    // refresh if the command has not been created yet.
                    _verifyEmailCommand?.RaiseCanExecuteChanged();
                    // An empty code shows no message, yet the command stays disabled because
                    // IsValidCode is false.
                    if (!string.IsNullOrEmpty(AuthCode) && !IsValidCode)
                    {
                        return TranslationService.GetValue("InvalidCode");
                    }
                    break;
            }
            return null;
        }
    }
    #endregion

    void OnVerifyEmailCommand(string automationId)
    {
        // The result modal is published before the verification call starts.
        _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(Enums.Enums.SecondaryModalType.ActivationResult);
        _licenseService.Verify2FAToActivate(AuthCode);
    }

    void OnIssuesReceivingCodeCommand(string automationId)
    {
    }

    void OnBackCommand(string automationId)
    {
        // Goes back to the activation view in the same region.
        _regionManager.RequestNavigate(RegionNames.MainWindowSecondaryModalRegion, "ActivateSubscriptionView");
    }
}
