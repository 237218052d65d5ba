using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// The SelectOSViewModel is used in the SelectOSView.
    /// It will provide the necessary events, navigation, and data needed to support the SelectOS dialog.
    /// First step of the download flow. The code error dialog also returns here.
    /// </summary>
    public class SelectOSViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
	{
		private readonly IEventAggregator _eventAggregator;
		private readonly IRegionManager _regionManager;

		private DelegateCommand<string>? _closeCommand;
		private DelegateCommand<string>? _androidCommand;
		private DelegateCommand<string>? _iosCommand;
		private DelegateCommand<string>? _macCommand;
		private DelegateCommand<string>? _windowsCommand;

		public SelectOSViewModel(IEventAggregator eventAggregator, IRegionManager regionManager)
		{
			_eventAggregator = eventAggregator;
			_regionManager = regionManager;
		}

		public DelegateCommand<string> CloseCommand => _closeCommand ?? (_closeCommand = new DelegateCommand<string>(OnCloseCommand));
		
		public DelegateCommand<string> AndroidCommand => _androidCommand ?? (_androidCommand = new DelegateCommand<string>(OnAndroidCommand));

		public DelegateCommand<string> IOSCommand => _iosCommand ?? (_iosCommand = new DelegateCommand<string>(OnIOSCommand));

		public DelegateCommand<string> MacCommand => _macCommand ?? (_macCommand = new DelegateCommand<string>(OnMacCommand));

		public DelegateCommand<string> WindowsCommand => _windowsCommand ?? (_windowsCommand = new DelegateCommand<string>(OnWindowsCommand));

		/// <summary>
		/// False lets the region drop this view on navigation away, so each visit gets a new
		/// instance.
		/// </summary>
		public bool KeepAlive => false;

		/// <summary>
		/// Called after navigated to this ViewModel.
		/// </summary>
		/// <param name="navigationContext"></param>
		public void OnNavigatedTo(NavigationContext? navigationContext)
		{
		}

		/// <summary>
		/// Check to see if the ViewModelBase should handle navigation.
		/// </summary>
		/// <param name="navigationContext"></param>
		/// <returns>Returns true always if no other criteria.</returns>
		public bool IsNavigationTarget(NavigationContext? navigationContext)
        {
			return true;
        }

		/// <summary>
		/// Called before navigating away from this ViewModel.
		/// </summary>
		/// <param name="navigationContext"></param>
		public void OnNavigatedFrom(NavigationContext? navigationContext)
		{
		}

		/// <summary>
		/// Close dialog.
		/// </summary>
		/// <param name="automationId">Item that called this event.</param>
		private void OnCloseCommand(string? automationId)
		{
			// Only closes the secondary modal. Unlike the code view, it publishes no seats
			// refresh.
			_eventAggregator.GetEvent<CloseSecondaryModalEvent>().
					Publish();
		}

		/// <summary>
		/// Navigate to the download view for Android.
		/// </summary>
		/// <param name="automationId">Item that called this event.</param>
		private void OnAndroidCommand(string? automationId)
        {
			// The key "os" and the SupportedOS type must match what DownloadDraberiaViewModel reads
			// with GetValue<SupportedOS>. Android and iOS make that view show a QR code.
			NavigationParameters parameters = new() { { "os", SupportedOS.Android } };
			// Replaces this view inside the same secondary modal region.
			_regionManager.RequestNavigate("MainWindowSecondaryModalRegion", "DownloadDraberiaView", parameters);
		}

		/// <summary>
		/// Navigate to the download view for iOS.
		/// </summary>
		/// <param name="automationId">Item that called this event.</param>
		private void OnIOSCommand(string? automationId)
        {
            NavigationParameters parameters = new() { { "os", SupportedOS.IOS } };
            _regionManager.RequestNavigate("MainWindowSecondaryModalRegion", "DownloadDraberiaView", parameters);
        }

		/// <summary>
		/// Navigate to the download view for Mac.
		/// </summary>
		/// <param name="automationId">Item that called this event.</param>
		private void OnMacCommand(string? automationId)
        {
            // Mac and Windows go to the same download view but leave its QR code off.
            NavigationParameters parameters = new() { { "os", SupportedOS.Mac } };
            _regionManager.RequestNavigate("MainWindowSecondaryModalRegion", "DownloadDraberiaView", parameters);
        }

		/// <summary>
		/// Navigate to the download view for Windows.
		/// </summary>
		/// <param name="automationId">Item that called this event.</param>
		private void OnWindowsCommand(string? automationId)
        {
            NavigationParameters parameters = new() { { "os", SupportedOS.Windows } };
            _regionManager.RequestNavigate("MainWindowSecondaryModalRegion", "DownloadDraberiaView", parameters);
        }
	}
}
