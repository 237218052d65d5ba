using PelvaZo.Events;
using PelvaZo.Navigation;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// The security advisor panel (SecurityAdvisorView): opens the tab its "tab" parameter names
    /// (This PC when absent) and hands the other parameters to that page. Its tabs follow
    /// SecurityAdvisorTab; Close closes the panel.
    /// </summary>
    public class SecurityAdvisorViewModel : BindableBase, INavigationAware
    {
        private readonly INavigationService _navigationService;
        private readonly IEventAggregator _eventAggregator;
        private int _selectedTabIndex;
        private DelegateCommand<string> _closeCommand;

        public SecurityAdvisorViewModel(INavigationService navigationService, IEventAggregator eventAggregator)
        {
            _navigationService = navigationService;
            _eventAggregator = eventAggregator;
        }

        public DelegateCommand<string> CloseCommand =>
            _closeCommand ??= new DelegateCommand<string>(_ => _eventAggregator.GetEvent<ClosePrimaryModalEvent>().Publish());

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                SetProperty(ref _selectedTabIndex, value);
                OpenTab((SecurityAdvisorTab)value, null);
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            navigationContext.Parameters.TryGetValue("tab", out SecurityAdvisorTab tab);
            _selectedTabIndex = (int)tab;
            RaisePropertyChanged(nameof(SelectedTabIndex));
            OpenTab(tab, navigationContext.Parameters);
        }

        private void OpenTab(SecurityAdvisorTab tab, NavigationParameters parameters)
        {
            _navigationService.TransitionToState(tab == SecurityAdvisorTab.OtherDevices
                ? NavigationState.SecurityAdvisorOtherDevices : NavigationState.SecurityAdvisorThisPc, parameters);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Leaving the panel closes its tab region's navigation state, as the detection history panel does.
            _navigationService.TransitionToState(NavigationState.None);
        }
    }
}
