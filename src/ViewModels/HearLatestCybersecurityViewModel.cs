using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

using System.ComponentModel;
using PelvaZo.Core.Enums;
using PelvaZo.Core.Events;
using PelvaZo.Core.Extensions;
using PelvaZo.Core.Interfaces;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;
using AmplitudeEventProperties = PelvaZo.Services.Dto.Models.AmplitudeEventProperties;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// The HearLatestCybersecurityViewModel is used in the HearLatestCybersecurityView.
    /// It will provide the necessary events, navigation, and data needed to support the HearLatestCybersecurity dialog.
    /// Onboarding step that optionally collects a newsletter email before the flow closes or
    /// leads to the dashboard.
    /// </summary>
    public class HearLatestCybersecurityViewModel : BindableBase, IDataErrorInfo, INavigationAware, IRegionMemberLifetime
	{
		private readonly IEventAggregator _eventAggregator;
        private readonly IMBSettings _settings;
        private readonly IEmailCollectorService _emailCollectorService;
        private readonly IAmplitudeService _amplitudeService;

		private DelegateCommand<string>? _getStartedCommand;
		private DelegateCommand<string>? _backCommand;
		private string? _email;

        public HearLatestCybersecurityViewModel(IEventAggregator eventAggregator,IOSFacilities osFacilities, IMBSettings mbSettings, IEmailCollectorService emailCollectorService, IAmplitudeService amplitudeService)
        {
            this._eventAggregator = eventAggregator;
            this._settings = mbSettings;
            this._emailCollectorService = emailCollectorService;
            this._amplitudeService = amplitudeService;
        }
		
		public DelegateCommand<string> GetStartedCommand => _getStartedCommand ?? (_getStartedCommand = new DelegateCommand<string>(OnGetStartedCommand));

		public DelegateCommand<string> BackCommand => _backCommand ?? (_backCommand = new DelegateCommand<string>(OnBackCommand));

		/// <summary>
		/// False lets the region drop this view on navigation away, so the next visit starts with a
		/// new instance and an empty Email.
		/// </summary>
		public bool KeepAlive => false;

		/// <summary>
		/// Gets or sets the person's email address for optional collection.
		/// </summary>
		public string? Email
		{
			get => _email;
			set
			{
				SetProperty(ref _email, value);

			}
		}

		/// <summary>
		/// Returns if the email is valid.
		/// </summary>
		public bool IsValidEmail => Email.IsValidEmail();

		/// <summary>
		/// Provides validation for the email.
		/// </summary>
		/// <param name="propertyName">The name of the property being validated.</param>
		/// <returns>
		/// An error message indicating what is wrong with this object or 
		/// null or System.String.Empty if there are no errors (no error message).
		/// </returns>
		public string this[string? propertyName]
		{
			get
			{
				// Only Email is validated, and only when it holds text, so leaving it blank is
				// never an error.
				if (propertyName == nameof(Email))
				{
					if (!string.IsNullOrEmpty(Email) && !IsValidEmail)
					{
						return TranslationService.GetValue("InvalidEmail");
					}
				}

				return null;

			}
		}

		/// <summary>
		///Gets an error message indicating what is wrong with this object.
		/// </summary>
		/// <returns>
		///An error message indicating what is wrong with this object. The default is an empty string ("").
		///</returns>
		public string? Error => null;

		/// <summary>
		/// Called after navigated to this ViewModel.
		/// </summary>
		/// <param name="navigationContext"></param>
		public void OnNavigatedTo(NavigationContext? navigationContext)
        {
		}

		/// <summary>
		/// Check to see if the ViewModelBase should handle navigation.
		/// </summary>
		/// <param name="navigationContext"></param>
		/// <returns>Returns true always if no other criteria.</returns>
		public bool IsNavigationTarget(NavigationContext? navigationContext)
        {
			return true;
        }

		/// <summary>
		/// Called before navigating away from this ViewModel.
		/// </summary>
		/// <param name="navigationContext"></param>
		public void OnNavigatedFrom(NavigationContext? navigationContext)
		{
		}

		/// <summary>
		/// Sends the email if it is valid and closes the onboarding flow.
		/// </summary>
		/// <param name="automationId">Item that called this event.</param>
		private async void OnGetStartedCommand(string? automationId)
		{
			// An empty or invalid address does not block the flow: sending is skipped and the
			// close steps below still run.
			if (IsValidEmail)
			{
				// The send is awaited before the settings are read. Because this handler is async
				// void, an exception here skips every step below.
				await _emailCollectorService.SendCollectedEmailAsync(Email!, EmailCollectionPath.Onboarding);
			}

            ApplicationSettings? setting = _settings.GetModel<ApplicationSettings>()!;
            // A value of 1 means onboarding was finished before, so only the two modals are closed
            // and no telemetry is sent.
            if (setting.CountOnboardingSeen == 1)
            {
                _eventAggregator
                    .GetEvent<ClosePrimaryModalEvent>()
                    .Publish();
                _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
                return;
            }

            // On the first finish this records the close, stores the flag so later runs take the
            // branch above, and then opens the dashboard.
            _amplitudeService.AddEvent("Close OnboardingFlow", null);
            _settings.AddOrUpdate<ApplicationSettings>(
                (m) => { m.CountOnboardingSeen = 1; });
            _eventAggregator
                .GetEvent<MainContentRegionNavigationRequested>()
                .Publish(IMainContentRegionNavigationParams.Dashboard);
        }

		/// <summary>
		/// Back to Draberia Premium Modal.
		/// </summary>
		/// <param name="automationId">Item that called this event.</param>
		private void OnBackCommand(string? automationId)
		{
            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().
                Publish(SecondaryModalType.DraberiaPremium, null);
        }
	}
}
