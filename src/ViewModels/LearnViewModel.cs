/*
 * Navigation-aware view model that stores the injected event aggregator, changes nothing on
 * navigation and lets Prism reuse the same instance every time.
 */
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace PelvaZo.ViewModels
{
    public class LearnViewModel : BindableBase, INavigationAware
    {
        #region Members

        private IEventAggregator _eventAggregator;

        #endregion

        #region Constructors

        public LearnViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        #endregion

        #region INavigationAware implementation

        /// <summary>
        /// Navigating into or out of this view changes no state.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        #endregion
    }
}
