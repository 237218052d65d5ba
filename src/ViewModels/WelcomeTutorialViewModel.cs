/*
 * Runs the welcome screen of the dashboard tutorial in the secondary modal region. Let's Go swaps
 * the region to the step-by-step view, Skip swaps it to the check-later view, and Close records an
 * analytics event and publishes the event that closes the modal. No state is held, so the
 * navigation callbacks are empty.
 */
using Microsoft.Extensions.Logging;
using PelvaZo.Events;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;

namespace PelvaZo.ViewModels
{
    public class WelcomeTutorialViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;
        private readonly IAmplitudeService _amplitudeService;

        private DelegateCommand<string> _letsGoCommand;
        private DelegateCommand<string> _skipTutorialCommand;
        private DelegateCommand<string> _closeCommand;

        public WelcomeTutorialViewModel(
            IEventAggregator eventAggregator,
            IRegionManager regionManager,
            IAmplitudeService amplitudeService)
        {
            _eventAggregator = eventAggregator;
            _regionManager = regionManager;
            _amplitudeService = amplitudeService;
        }
        public DelegateCommand<string> LetsGoCommand
            => _letsGoCommand ?? (_letsGoCommand = new DelegateCommand<string>(OnLetsGoCommand));

        public DelegateCommand<string> SkipTutorialCommand
            => _skipTutorialCommand ?? (_skipTutorialCommand = new DelegateCommand<string>(OnSkipTutorialCommand));

        public DelegateCommand<string> CloseCommand
            => _closeCommand ?? (_closeCommand = new DelegateCommand<string>(OnCloseCommand));

        public bool KeepAlive { get; } = false;

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        private void OnLetsGoCommand(string automationId)
        {
            // TutorialStepsView's Back command on its first step navigates this same region back
            // here, so the two views can alternate.
            _regionManager.RequestNavigate("MainWindowSecondaryModalRegion", "TutorialStepsView");

        }
        private void OnSkipTutorialCommand(string automationId)
        {
            // Skipping does not close the modal; it only replaces the region's content.
            _regionManager.RequestNavigate("MainWindowSecondaryModalRegion", "CheckTutorialLaterView");
        }
        private void OnCloseCommand(string automationId)
        {
            // Same event name and close event as TutorialStepsViewModel's Close, so a close from
            // either screen is logged identically.
            _amplitudeService.AddEvent("Close DashboardTutorial", null);
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }
    }
}
