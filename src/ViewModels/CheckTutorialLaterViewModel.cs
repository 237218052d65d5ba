using PelvaZo.Events;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// Page reached from the tutorial. Both its commands send the user back to the dashboard by
    /// closing the secondary modal.
    /// </summary>
    public class CheckTutorialLaterViewModel: BindableBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IAmplitudeService _amplitudeService;

        private DelegateCommand<string> _goToTheDashboardCommand;
        private DelegateCommand<string> _closeCommand;

        public CheckTutorialLaterViewModel(
            IEventAggregator eventAggregator,
            IAmplitudeService amplitudeService)
        {
            _eventAggregator = eventAggregator;
            _amplitudeService = amplitudeService;
        }

        /// <summary>
        /// Created lazily on first access and then cached.
        /// </summary>
        public DelegateCommand<string> GoToTheDashboardCommand =>
            _goToTheDashboardCommand ?? (_goToTheDashboardCommand = new DelegateCommand<string>(OnGoToTheDashboardCommand));

        public DelegateCommand<string> CloseCommand =>
            _closeCommand ?? (_closeCommand = new DelegateCommand<string>(OnCloseCommand));


        #region INavigationAware implementation

        /// <summary>
        /// IRegionMemberLifetime
        /// Returning false lets the region remove this instance once it is deactivated.
        /// </summary>
        public bool KeepAlive => false;


        /// <summary>
        /// INavigationAware
        /// Called when the implementer has been navigated to.
        /// </summary>
        /// <param name="navigationContext">Navigation context</param>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// INavigationAware
        /// Called to determine if this instance can handle the navigation request.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always reuses this instance for navigation requests to this view.
            return true;
        }

        /// <summary>
        /// INavigationAware
        /// Called when this instance is no longer is the active content in a region.
        /// </summary>
        /// <param name="navigationContext">Navigation context</param>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        #endregion

        #region Command handlers

        /// <summary>
        /// Going to the dashboard and closing the page behave the same, and both log the same close
        /// event.
        /// </summary>
        private void OnGoToTheDashboardCommand(string automationId)
        {
            CloseTutorialAndNavigateToDashboard();
        }

        private void OnCloseCommand(string automationId)
        {
            CloseTutorialAndNavigateToDashboard();
        }

        // Navigates to Dashboard page and closes Tutorial modal
        private void CloseTutorialAndNavigateToDashboard()
        {
            // Telemetry is recorded before the modal is closed, so the event is sent even if
            // closing tears this view down.
            _amplitudeService.AddEvent("Close DashboardTutorial", null);
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().Publish();
        }
        #endregion
    }
}
