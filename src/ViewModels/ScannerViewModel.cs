using PelvaZo.Navigation;
using Prism.Mvvm;
using Prism.Regions;
using static PelvaZo.Enums.Enums;
using static PelvaZo.Enums.ScannerEnums;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// The scanner panel (ScannerView): tells the scanner navigator it is open and opens the page its
    /// callers ask for ("tab", "scannerPage", "pageNavigationParameters"), else the page the scan state picks.
    /// </summary>
    public class ScannerViewModel : BindableBase, INavigationAware
    {
        private readonly IScannerNavigator _scannerNavigator;

        public ScannerViewModel(IScannerNavigator scannerNavigator)
        {
            _scannerNavigator = scannerNavigator;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            NavigationParameters parameters = navigationContext.Parameters;
            _scannerNavigator.ScannerPanelOpened();
            parameters.TryGetValue("tab", out ScannerTab tab);
            if (tab != ScannerTab.ScanStatus || parameters.ContainsKey("scannerPage"))
            {
                ScannerPage page = tab == ScannerTab.ScanReports ? ScannerPage.Reports
                    : tab == ScannerTab.ScanScheduler ? ScannerPage.Scheduler : parameters.GetValue<ScannerPage>("scannerPage");
                _scannerNavigator.NavigateScannerPage(page, parameters.GetValue<NavigationParameters>("pageNavigationParameters"));
            }
            else
            {
                _scannerNavigator.HandleScannerNavigation();
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _scannerNavigator.ScannerPanelClosed();
        }
    }
}
