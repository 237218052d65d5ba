using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

using PelvaZo.Core.Interfaces;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;
using System.Linq;
using PelvaZo.Services.Enums;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// The DraberiaPremiumViewModel is used in the DraberiaPremiumView.
    /// It will provide the necessary events, navigation, and data needed to support the DraberiaPremium dialog.
    /// </summary>
    public class DraberiaPremiumViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
	{
		private readonly IEventAggregator _eventAggregator;
        private readonly ILicenseService _licenseService;
        private readonly IOSFacilities _osFacilities;
        private readonly ICartUrlService _cartUrlService;
        private readonly IAmplitudeService _amplitudeService;
		private readonly ICustomizationService _customizationService;

		private DelegateCommand<string>? _buyNowCommand;
		private DelegateCommand<string>? _activateSubscriptionCommand;
		private DelegateCommand<string>? _maybeLaterCommand;

		/// <summary>
		/// Middle part of the telemetry Source. For automationId "btnBuy" the Source is
		/// "OnboardingWizard.dialogDraberiaPremium.btnBuy".
		/// </summary>
		private readonly string _rootTelemetry = "dialogDraberiaPremium";

		public DraberiaPremiumViewModel(
			IEventAggregator eventAggregator,
            ILicenseService licenseService,
            IOSFacilities osFacilities,
            ICartUrlService cartUrlService,
			IAmplitudeService amplitudeService,
            ICustomizationService customizationService)
		{
			_eventAggregator = eventAggregator;
            _osFacilities = osFacilities;
            _licenseService = licenseService;
            _cartUrlService = cartUrlService;
            _amplitudeService = amplitudeService;
            _customizationService = customizationService;
        }

		public DelegateCommand<string> BuyNowCommand => _buyNowCommand ?? (_buyNowCommand = new DelegateCommand<string>(OnBuyNowCommand));

		public DelegateCommand<string> ActivateSubscriptionCommand => _activateSubscriptionCommand ?? (_activateSubscriptionCommand = new DelegateCommand<string>(OnActivateSubscriptionCommand));

		public DelegateCommand<string> MaybeLaterCommand => _maybeLaterCommand ?? (_maybeLaterCommand = new DelegateCommand<string>(OnMaybeLaterCommand));

		/// <summary>
		/// False lets the region drop this view on navigation away, so each visit gets a new
		/// instance.
		/// </summary>
		public bool KeepAlive => false;

		public string Title
		{ 
			// The title is worked out on each read and no change notification is raised, so a
			// later change to the customizations only shows once the view is bound again.
			get
			{
				// The Teams title appears only when the onboarding wizard customizations contain
				// Teams. Every other case gets the Premium title.
				if (!_customizationService.GetCustomizations(CustomizableModule.OnboardingWizard)
					.Contains(CustomizationType.Teams))
					return TranslationService.GetValue("DraberiaPremium");

				return TranslationService.GetValue("DraberiaTeams");
			} 
		}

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
        /// Opens the browser with a cart url.
        /// </summary>
        /// <param name="automationId">Item that called this event.</param>
        private void OnBuyNowCommand(string? automationId)
        {
            // The cart URL is opened before the telemetry is recorded. If new Uri throws for a URL
            // that is not absolute, no "Launch Cart" event is sent.
            string cart = _cartUrlService.BuildBuyAppUrl("mb5-onboarding");
            _osFacilities.OpenUrl(new System.Uri(cart));

            _amplitudeService.AddEvent("Launch Cart", new AmplitudeEventProperties
            {
                Source = $"OnboardingWizard.{_rootTelemetry}.{automationId}",
                Url = cart
            });
        }
        /// <summary>
        /// Open the ActivateSubscription modal.
        /// </summary>
        /// <param name="automationId">Item that called this event.</param>
        private void OnActivateSubscriptionCommand(string? automationId)
		{
			// Replaces the current secondary modal with the subscription activation dialog.
			_eventAggregator.GetEvent<DisplaySecondaryModalEvent>().
                Publish(SecondaryModalType.ActivateSubscription, null);
		}

		/// <summary>
		/// Maybe Later: Display the trial modal if a trial is available, otherwise the HearLatestCybersecurity modal.
		/// </summary>
		/// <param name="automationId">Item that called this event.</param>
		private void OnMaybeLaterCommand(string? automationId)
		{
            // The trial dialog is offered only while the license service reports a trial as
            // available. It receives its caller through the navigationSource parameter.
            if (_licenseService.PremiumTrialAvailable)
            {
                _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().
                    Publish(SecondaryModalType.TryMBPremiumFor14Days, new NavigationParameters { { "navigationSource", "OnboardingWizard" } });
			}
            else
            {
                // Display Hear Latest Cybersecurity - do not opt-in.
                _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().
                    Publish(SecondaryModalType.HearLatestCybersecurity, null);
            }
        }
	}
}
