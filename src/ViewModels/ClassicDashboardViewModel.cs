/*
 * Fills the classic dashboard on each navigation to it. Each time, it logs a "Show Dashboard"
 * analytics event and then asks the region manager to show one card view, by name, in each of six
 * dashboard regions. KeepAlive is true, so the same instance handles every later visit. The other
 * navigation hooks do nothing.
 */
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Regions;
using PelvaZo.Core.Enums;

namespace PelvaZo.ViewModels
{
    public class ClassicDashboardViewModel : Prism.Mvvm.BindableBase, Prism.Regions.INavigationAware, IRegionMemberLifetime
    {
        private readonly IRegionManager _regionManager;
        private readonly IAmplitudeService _amplitudeService;

        public ClassicDashboardViewModel(IRegionManager regionManager, IAmplitudeService amplitudeService)
        {
            _regionManager = regionManager;
            _amplitudeService = amplitudeService;
        }

        public bool KeepAlive
        {
            get { return true; }
        }

        #region INavigationAware
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The event is sent with no properties.
            _amplitudeService.AddEvent("Show Dashboard", null);
            // Views are requested by name, so each name must match a view registered for
            // navigation. The requests rerun on every visit, not only the first.
            _regionManager.RequestNavigate(RegionNames.ClassicScannerDashboardRegion, "ClassicScannerCardView");
            _regionManager.RequestNavigate(RegionNames.ClassicDetectionHistoryDashboardRegion, "ClassicDetectionHistoryCardView");
            _regionManager.RequestNavigate(RegionNames.ClassicRealTimeProtectionDashboardRegion, "ClassicRealTimeProtectionCardView");
            _regionManager.RequestNavigate(RegionNames.ClassicVPNDashboardRegion, "ClassicVPNCardView");
            _regionManager.RequestNavigate(RegionNames.ClassicSecurityAdvisorOtherDevicesRegion, "ClassicSecurityAdvisorOtherDevicesCardView");
            // The notification area is requested last, after the five card regions.
            _regionManager.RequestNavigate(RegionNames.ClassicDashboardNotificationArea, "ClassicDashboardNotificationAreaView");
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
        #endregion
    }
}
