using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Helpers;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// The DownloadDraberiaViewModel is used in the DownloadDraberiaView.
    /// It will provide the necessary events, navigation, and data needed to support the DownloadDraberia dialog.
    /// </summary>
    public class DownloadDraberiaViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
	{
		private readonly IEventAggregator _eventAggregator;
		private readonly IRegionManager _regionManager;

		private DelegateCommand<string>? _closeCommand;
		private DelegateCommand<string>? _nextCommand;
		private DelegateCommand<string>? _copyLinkCommand;
		/// <summary>
		/// Keeps the enum default when navigation brings no "os" parameter.
		/// </summary>
		private SupportedOS _os;
		private bool _showQRCode;

		public DownloadDraberiaViewModel(IEventAggregator eventAggregator, IRegionManager regionManager)
		{
			_eventAggregator = eventAggregator;
			_regionManager = regionManager;
		}

		public DelegateCommand<string> CloseCommand => _closeCommand ?? (_closeCommand = new DelegateCommand<string>(OnCloseCommand));

		public DelegateCommand<string> NextCommand => _nextCommand ?? (_nextCommand = new DelegateCommand<string>(OnNextCommand));

		public DelegateCommand<string> CopyLinkCommand => _copyLinkCommand ?? (_copyLinkCommand = new DelegateCommand<string>(OnCopyLinkCommand));

		/// <summary>
		/// False lets the region drop this view on navigation away, so each visit starts with
		/// ShowQRCode false.
		/// </summary>
		public bool KeepAlive => false;

		public string URL => "https://downloads.example/getprotection";

		public SupportedOS OS
		{
			get => _os;
			set => SetProperty(ref _os, value);
		}

		public bool ShowQRCode
		{
			get => _showQRCode;
			set => SetProperty(ref _showQRCode, value);
		}

		/// <summary>
		/// Called after navigated to this ViewModel.
		/// </summary>
		/// <param name="navigationContext"></param>
		public void OnNavigatedTo(NavigationContext? navigationContext)
        {
			// The comparison with true covers a null context. With no "os" key, OS and ShowQRCode
			// keep their defaults.
			if (navigationContext?.Parameters.ContainsKey("os") == true)
            {
				OS = navigationContext.Parameters.GetValue<SupportedOS>("os");
				// Only Android and iOS turn the QR code on. Nothing in this view sets it back to
				// false.
				switch (OS)
                {
					case SupportedOS.Android:
					case SupportedOS.IOS:
						ShowQRCode = true;
						break;
					default:
						break;
                }
            }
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
			_eventAggregator.GetEvent<CloseSecondaryModalEvent>().
					Publish();
		}

		/// <summary>
		/// Navigate to the code generation view.
		/// </summary>
		/// <param name="automationId">Item that called this event.</param>
		private void OnNextCommand(string? automationId)
		{
            // Replaces this view with code generation inside the same secondary modal region.
            _regionManager.RequestNavigate("MainWindowSecondaryModalRegion", "GenerateMBCodeView");
		}

		/// <summary>
		/// Copy the download link to the clipboard.
		/// </summary>
		/// <param name="automationId">Item that called this event.</param>
		private void OnCopyLinkCommand(string? automationId)
		{
			// Clipboard.SetText runs on the calling thread, and any exception it throws goes up to
			// the command caller.
			System.Windows.Clipboard.SetText(URL);
		}
	}
}
