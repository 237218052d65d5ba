/*
 * View model whose close command publishes a ClosePrimaryModalEvent with no payload, leaving the
 * closing to whatever subscribes. Its navigation callbacks do nothing.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using PelvaZo.Events;

namespace PelvaZo.ViewModels
{
    public class DeviceSummaryViewModel : BindableBase, INavigationAware
    {
        private IEventAggregator _eventAggregator;
        private DelegateCommand _closeModalCommand;

        public DeviceSummaryViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this instance for each navigation to the view.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
  
        /// <summary>
        /// The command is created on first access and then cached in the field.
        /// </summary>
        public DelegateCommand CloseModalCommand =>
            _closeModalCommand ?? (_closeModalCommand = new DelegateCommand(() => {
                _eventAggregator.GetEvent<ClosePrimaryModalEvent>().Publish();
            }));    
    }
}
