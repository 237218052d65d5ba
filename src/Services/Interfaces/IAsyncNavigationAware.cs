/*
 * Lets a Prism view model handle navigation with async methods. The default interface
 * implementations start each method and discard its task, so the region neither waits for it nor
 * observes its exceptions.
 */
using Prism.Regions;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>INavigationAware with asynchronous handlers; the region calls them without waiting.</summary>
    public interface IAsyncNavigationAware : INavigationAware
    {
        Task OnNavigatedToAsync(NavigationContext navigationContext);
        Task OnNavigatedFromAsync(NavigationContext navigationContext);
        void INavigationAware.OnNavigatedTo(NavigationContext navigationContext) => _ = OnNavigatedToAsync(navigationContext);
        void INavigationAware.OnNavigatedFrom(NavigationContext navigationContext) => _ = OnNavigatedFromAsync(navigationContext);
    }
}
