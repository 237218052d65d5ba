/*
 * Runs the premium trial welcome dialog inside the secondary modal. It sends show and close
 * analytics events tagged with a fixed content name. Application settings decide whether this is
 * the onboarding flow and whether to ask for an email, and a customization flag marks Teams.
 * OnNavigatedTo stores the navigation source, which start-trial later builds into the trial source
 * path. Start-trial may close both modals, then publishes the onboarding overlay with the trial
 * flag, and finally sends the email if it is valid.
 */
using PelvaZo.Core.Extensions;
using PelvaZo.Core.Interfaces;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using Prism.Mvvm;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Regions;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using PelvaZo.Core.Enums;

namespace PelvaZo.ViewModels;

public class WelcomeToPremiumTrialViewModel : BindableBase, IDataErrorInfo, INavigationAware, IRegionMemberLifetime
{
    readonly IEventAggregator _eventAggregator;
    readonly IMBSettings _settings;
    readonly IEmailCollectorService _emailCollectorService;
    readonly IAmplitudeService _amplitudeService;
    readonly ICustomizationService _customizationService;
    DelegateCommand<string> _closeCommand = null;
    DelegateCommand<string> _startTrialCommand = null;
    string _email;
    /// <summary>
    /// Used as the Content of every analytics event here and as the middle part of the trial source
    /// path.
    /// </summary>
    readonly string _rootTelemetry = "dialogWelcomeToPremiumTrial";
    /// <summary>
    /// Starts empty. OnNavigatedTo overwrites it, possibly with null.
    /// </summary>
    string _navigationSource = string.Empty;

    public WelcomeToPremiumTrialViewModel(IEventAggregator eventAggregator, IOSFacilities osFacilities, IMBSettings mbSettings, IEmailCollectorService emailCollectorService, IAmplitudeService amplitudeService, ICustomizationService customizationService)
    {
        _eventAggregator = eventAggregator;
        _settings = mbSettings;
        _emailCollectorService = emailCollectorService;
        _amplitudeService = amplitudeService;
        _customizationService = customizationService;
    }

    public DelegateCommand<string> CloseCommand
    {
        get { return _closeCommand = _closeCommand ?? new DelegateCommand<string>(ExecuteCloseCommand); }
    }

    public DelegateCommand<string> StartTrialCommand
    {
        // The command runs OnStartTrialCommand through an async lambda and does not wait for the
        // email send to finish.
        get { return _startTrialCommand = _startTrialCommand ?? new DelegateCommand<string>(async (automationId) => { await OnStartTrialCommand(automationId); }); }
    }

    public bool KeepAlive
    {
        get { return false; }
    }
    
    public string Email
    {
        get
        {
            return _email;
        }
        set
        {
            SetProperty(ref _email, value);
        }
    }

    /// <summary>
    /// Computed on each read, with no change notification of its own.
    /// </summary>
    public bool IsValidEmail => Email.IsValidEmail();

    #region IDataErrorInfo
    public string Error => null;
    public string this[string propertyName]
    {
        get
        {
            switch (propertyName)
            {
                case nameof(Email):
                    // An empty email shows no message, so the field can be left blank without an
                    // error.
                    if (!string.IsNullOrEmpty(Email) && !IsValidEmail)
                    {
                        return TranslationService.GetValue("InvalidEmail");
                    }
                    break;
            }
            return null;
        }
    }
    #endregion

    public bool IsOnboardingFlow
    {
        get
        {
            // Read from settings on every get, so the value reflects the current stored count.
            var count = _settings.GetModel<ApplicationSettings>().CountOnboardingSeen;

            // When it's the first time displaying the trial onboarding, count == 0.
            return count == 0;
        }
    }

    public bool IsTeams
    {
        get
        {
            var customizations = _customizationService.GetCustomizations(CustomizableModule.MockMain);
            // True when the MockMain customizations include the Teams configuration entry.
            return customizations.Contains(CustomizationType.ConfigurationDraberiaTeams);
        }
    }

    public bool ShowEmailCollection
    {
        get
        {
            var emailCollected = _settings.GetModel<ApplicationSettings>().EmailCollected;
            // The collection field is shown unless the setting is exactly true.
            return emailCollected is not true;
        }
    }

    #region INavigationAware
    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        // Null-conditionals turn a missing context or parameter set into a null source instead of
        // throwing.
        _navigationSource = navigationContext?.Parameters?.GetValue<string>("navigationSource");
        // The show event carries the stored source, which may be null.
        _amplitudeService.AddEvent("Show InAppDialog", new AmplitudeEventProperties { Content = _rootTelemetry, Source = _navigationSource });
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext) { }
    #endregion

    void ExecuteCloseCommand(string automationId)
    {
        // For closing, the clicked control's automation id serves as the Source.
        _amplitudeService.AddEvent("Close InAppDialog", new AmplitudeEventProperties { Content = _rootTelemetry, Source = automationId });
        _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
    }

    async Task OnStartTrialCommand(string automationId)
    {
        var count = _settings.GetModel<ApplicationSettings>().CountOnboardingSeen;
        // When the onboarding count is exactly 1, both modals close first. At 0, which
        // IsOnboardingFlow treats as the first showing, they stay open.
        if (count == 1)
        {
            _eventAggregator.GetEvent<ClosePrimaryModalEvent>().Publish();
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }

        // Start-trial logs the same close event as the close command, with the automation id as
        // Source.
        _amplitudeService.AddEvent("Close InAppDialog", new AmplitudeEventProperties { Content = _rootTelemetry, Source = automationId });

        // Example: source "menu" and id "startButton" give
        // "menu.dialogWelcomeToPremiumTrial.startButton". A null source interpolates as empty and
        // gives a leading dot.
        _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(
            Enums.Enums.SecondaryModalType.OnboardingOverlay, new NavigationParameters
            {
                { DataParameters.activatingTrial, true },
                { DataParameters.trialStartSource, $"{_navigationSource}.{_rootTelemetry}.{automationId}" }
            });

        // The email is sent only if valid and only after the overlay is published. This await is
        // the method's last step.
        if (IsValidEmail)
        {
            await _emailCollectorService.SendCollectedEmailAsync(Email, EmailCollectionPath.InAppUpsell);
        }
    }
}
