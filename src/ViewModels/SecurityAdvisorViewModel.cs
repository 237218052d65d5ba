using PelvaZo.Navigation;
using Prism.Mvvm;
using Prism.Regions;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// The security advisor panel (SecurityAdvisorView): opens the tab its "tab" parameter names
    /// (This PC when absent) and hands the other parameters to that page.
    /// </summary>
    public class SecurityAdvisorViewModel : BindableBase, INavigationAware
    {
        private readonly INavigationService _navigationService;

        public SecurityAdvisorViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            navigationContext.Parameters.TryGetValue("tab", out SecurityAdvisorTab tab);
            _navigationService.TransitionToState(tab == SecurityAdvisorTab.OtherDevices
                ? NavigationState.SecurityAdvisorOtherDevices : NavigationState.SecurityAdvisorThisPc, navigationContext.Parameters);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Leaving the panel closes its tab region's navigation state, as the detection history panel does.
            _navigationService.TransitionToState(NavigationState.None);
        }
    }
}
