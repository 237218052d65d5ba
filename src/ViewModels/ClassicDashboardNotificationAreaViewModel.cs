/*
 * Keeps a dashboard notification area in step with a score service. The constructor subscribes to
 * score updates and premium license changes, then seeds Score and State from the current score.
 * Each score sets Score and maps it to a Poor, Fair or Good state. The details command publishes a
 * primary modal event that opens the security advisor on its this-PC tab. KeepAlive returns true,
 * so one instance and its subscriptions stay in the region.
 */
using PelvaZo.Core;
using PelvaZo.Events;
using PelvaZo.Extensions;
using Prism.Mvvm;
using PelvaZo.Services.Interfaces;
using Draberia.Protection.Interop;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels;

public class ClassicDashboardNotificationAreaViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
{
    private readonly IEventAggregator _eventAggregator;
    private readonly ILicenseService _licenseService;
    private readonly ISecurityAdvisorService _securityAdvisorService;
    private readonly ITrustedAdvisorScoreService _trustedAdvisorScoreService;
    DelegateCommand<string> _viewDetailsCommand;
    SecurityAdvisorEnums.ProtectionState _state;
    int _score;

    public ClassicDashboardNotificationAreaViewModel(
        IEventAggregator eventAggregator,
        ILicenseService licenseService,
        ISecurityAdvisorService securityAdvisorService,
        ITrustedAdvisorScoreService trustedAdvisorScoreService)
    {
        _eventAggregator = eventAggregator;
        _licenseService = licenseService;
        _securityAdvisorService = securityAdvisorService;
        _trustedAdvisorScoreService = trustedAdvisorScoreService;

        // Init takes the int the event passes, so every update reruns the same mapping as
        // construction.
        _trustedAdvisorScoreService.ScoreUpdated += Init;
        // The lambda discards the license state and only raises IsLicensed, whose getter rereads
        // HasPremiumFeatures from the service.
        _licenseService.LicenseStatePremiumChanged += (_LicenseStateEnum _) => RaisePropertyChanged(nameof(IsLicensed));

        // Seeds Score and State from the service's current value so the view has values before the
        // first update arrives.
        Init(_trustedAdvisorScoreService.Score);
    }
    
    /// <summary>
    /// True keeps this instance in the region after navigating away, so its values and event
    /// handlers persist across visits.
    /// </summary>
    public bool KeepAlive => true;

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
    }

    public bool IsLicensed => _licenseService.HasPremiumFeatures;

    public SecurityAdvisorEnums.ProtectionState State
    {
        get => _state;
        set => SetProperty(ref _state, value);
    }

    /// <summary>The protection score, which places the gauge's pointer.</summary>
    public int Score
    {
        get => _score;
        set => SetProperty(ref _score, value);
    }

    /// <summary>
    /// Created on first read and reused after that, so bindings always see the same command.
    /// </summary>
    public DelegateCommand<string> ViewDetailsCommand => _viewDetailsCommand ??= new DelegateCommand<string>(ExecuteViewDetailsCommand);

    void Init(int score)
    {
        SetProperties(score);
    }
    
    void SetProperties(int score)
    {
        // Score is set before State. Example: 75 fails the 69 band and matches the 79 band, giving
        // Fair; 80 and above give Good, and any score of 69 or below, negatives included, gives
        // Poor.
        Score = score;
        // The bands of TrustedAdvisorGauge.GetColorsForScore.
        State = score switch
        {
            <= 69 => SecurityAdvisorEnums.ProtectionState.Poor,
            <= 79 => SecurityAdvisorEnums.ProtectionState.Fair,
            _ => SecurityAdvisorEnums.ProtectionState.Good
        };
    }

    /// <summary>
    /// The automation id is ignored; every execution opens the same tab.
    /// </summary>
    void ExecuteViewDetailsCommand(string automationId)
    {
        OpenThisPcTab();
    }
    
    void OpenThisPcTab()
    {
        // The modal gets the tab to open and a fixed source name.
        _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.SecurityAdvisor, new Prism.Regions.NavigationParameters
        {
            { DataParameters.tab, SecurityAdvisorTab.ThisPc },
            { DataParameters.source, "TrustedAdvisorCard" }
        });
    }
}
