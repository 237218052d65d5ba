/*
 * Backs a welcome dialog: on arrival it decides whether the trial button shows, sends a telemetry
 * event that the dialog was displayed, and clears the ShowWelcomeToMb5Dialog setting. The trial
 * button follows the license service's trial-availability event while the dialog is open; the
 * handler is attached in OnNavigatedTo and removed in OnNavigatedFrom. Each of the three buttons
 * logs a close event tagged with its automation id and closes the tertiary modal, and the trial
 * button then opens the account-check modal.
 */
using System.Timers;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Interfaces;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Draberia.Protection.Interop;
using PelvaZo.Enums;
using static PelvaZo.Services.TranslationService;
using static PelvaZo.Enums.Enums;
using Draberia.UI.Notification;
using NotificationPopup = Draberia.UI.Notification.NotificationPopup;

namespace PelvaZo.ViewModels;

public class WelcomeToMb5ViewModel : BindableBase, INavigationAware
{
    private readonly IEventAggregator _eventAggregator;
    private readonly IAmplitudeService _amplitudeService;
    private readonly ILicenseService _licenseService;
    private readonly IMBSettings _mbSettings;
    private DelegateCommand<string> _closeCommand;
    private DelegateCommand<string> _getStartedCommand;
    private DelegateCommand<string> _startTrialCommand;
    private bool _showTrialButton;
    /// <summary>
    /// Sent as Content of every telemetry event and used as the prefix of each button's Source and
    /// as the navigationSource for the account check.
    /// </summary>
    private readonly string _rootTelemetry = "dialogWelcomeToMB5";

    public WelcomeToMb5ViewModel(
        IEventAggregator eventAggregator,
        IAmplitudeService amplitudeService,
        ILicenseService licenseService,
        IMBSettings mbSettings)
    {
        _eventAggregator = eventAggregator;
        _amplitudeService = amplitudeService;
        _licenseService = licenseService;
        _mbSettings = mbSettings;
    }

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        // Needs both the free license state and an available trial; for example, a free license
        // without an available trial hides the button.
        ShowTrialButton = _licenseService.LicenseStatePremium == _LicenseStateEnum.LICENSE_STATE_FREE && _licenseService.PremiumTrialAvailable;
        _licenseService.PremiumTrialAvailableChanged += OnTrialAvailableChanged;

        _amplitudeService.AddEvent("Show InAppDialog", new AmplitudeEventProperties { Content = _rootTelemetry});

        // Written on every arrival, before any button is pressed, so closing the dialog in any way
        // still leaves the setting false.
        _mbSettings.AddOrUpdate<ApplicationSettings>(m =>
        {
            m.ShowWelcomeToMb5Dialog = false;
        });

    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
        _licenseService.PremiumTrialAvailableChanged -= OnTrialAvailableChanged;
    }

    public bool ShowTrialButton
    {
        get => _showTrialButton;
        set => SetProperty(ref _showTrialButton, value);
    }

    public DelegateCommand<string> CloseCommand => _closeCommand ?? (_closeCommand = new DelegateCommand<string>(OnCloseCommand));
    public DelegateCommand<string> GetStartedCommand => _getStartedCommand ?? (_getStartedCommand = new DelegateCommand<string>(OnGetStartedCommand));
    public DelegateCommand<string> StartTrialCommand => _startTrialCommand ?? (_startTrialCommand = new DelegateCommand<string>(OnStartTrialCommand));
    /// <summary>
    /// Source joins the root name and the automation id, so an id of "btnClose" gives
    /// "dialogWelcomeToMB5.btnClose".
    /// </summary>
    private void OnCloseCommand(string automationId)
    {
        _amplitudeService.AddEvent("Close InAppDialog", new AmplitudeEventProperties { Content = _rootTelemetry, Source = _rootTelemetry + "." + automationId });
        _eventAggregator.GetEvent<CloseTertiaryModalEvent>().Publish();
    }
    /// <summary>
    /// Does the same as the close command; only the automation id in Source tells the two apart in
    /// telemetry.
    /// </summary>
    private void OnGetStartedCommand(string automationId)
    {
        _amplitudeService.AddEvent("Close InAppDialog", new AmplitudeEventProperties { Content = _rootTelemetry, Source = _rootTelemetry + "." + automationId });
        _eventAggregator.GetEvent<CloseTertiaryModalEvent>().Publish();
    }
    private void OnStartTrialCommand(string automationId)
    {
        _amplitudeService.AddEvent("Close InAppDialog", new AmplitudeEventProperties { Content = _rootTelemetry, Source = _rootTelemetry + "." + automationId });
        _eventAggregator.GetEvent<CloseTertiaryModalEvent>().Publish();
        // The tertiary modal is closed first, then the account check opens with this dialog's name
        // as navigationSource.
        _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(SecondaryModalType.CheckAccount, new NavigationParameters { { "navigationSource", _rootTelemetry } });
    }

    /// <summary>
    /// Re-reads the license state each time but takes trial availability from the event argument.
    /// </summary>
    private void OnTrialAvailableChanged(bool trialAvailable)
    {
        ShowTrialButton = _licenseService.LicenseStatePremium == _LicenseStateEnum.LICENSE_STATE_FREE && trialAvailable;
    }


}
