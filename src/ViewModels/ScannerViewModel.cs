/*
 * Drives the scanner panel's inner navigation. On arrival it reads the requested tab, shows it as
 * selected and opens the matching page; on leaving it tells the navigator the panel is closed. Tab
 * changes made by the user reach the same OpenTab path through SelectedTabIndex. OpenTab maps
 * fixed tabs to their pages and leaves the status tab to the navigator unless a page is named.
 */
using PelvaZo.Events;
using PelvaZo.Navigation;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using static PelvaZo.Enums.Enums;
using static PelvaZo.Enums.ScannerEnums;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// The scanner panel (ScannerView): tells the scanner navigator it is open and opens the page its
    /// callers ask for ("tab", "scannerPage", "pageNavigationParameters"), else the page the scan state picks.
    /// Its tabs follow ScannerTab; Close closes the panel.
    /// </summary>
    public class ScannerViewModel : BindableBase, INavigationAware
    {
        private readonly IScannerNavigator _scannerNavigator;
        private readonly IEventAggregator _eventAggregator;
        private int _selectedTabIndex;
        private DelegateCommand<string> _closeCommand;

        public ScannerViewModel(IScannerNavigator scannerNavigator, IEventAggregator eventAggregator)
        {
            _scannerNavigator = scannerNavigator;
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
                // Every set opens the tab, even when the index is unchanged, and tabs the user
                // picks get no extra parameters.
                OpenTab((ScannerTab)value, new NavigationParameters());
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            NavigationParameters parameters = navigationContext.Parameters;
            _scannerNavigator.ScannerPanelOpened();
            // Without a "tab" parameter, tab keeps its default value, the tab numbered 0.
            parameters.TryGetValue("tab", out ScannerTab tab);
            // The field is set directly and the change is raised by hand, so the setter does not
            // open the tab a second time.
            _selectedTabIndex = (int)tab;
            RaisePropertyChanged(nameof(SelectedTabIndex));
            OpenTab(tab, parameters);
        }

        private void OpenTab(ScannerTab tab, NavigationParameters parameters)
        {
            // The status tab with no "scannerPage" lets the navigator choose by scan state; any
            // other tab, or a named page, navigates directly.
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
