/*
 * Shows a one-time code from the license service, counts down until it expires, and lets the user
 * copy it, request a new one, or finish. Arriving by navigation starts a request, and the service
 * answers through MBCodeGenerationResponse, which is subscribed in the constructor and removed on
 * navigating away. A good answer sets the code and starts a once-per-second countdown tied to the
 * current cancellation token. A failed answer shows an error dialog that then sends the region
 * back to SelectOSView. IsGenerating decides whether the Done, Copy and Generate commands are
 * enabled.
 */
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using PelvaZo.Events;
using PelvaZo.Services;
using PelvaZo.Services.Interfaces;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// The GenerateMBCodeViewModel is used in the GenerateMBCodeView.
    /// It will provide the necessary events, navigation, and data needed to support the GenerateMBCode dialog.
    /// </summary>
    public class GenerateMBCodeViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
	{
		private readonly IEventAggregator _eventAggregator;
		private readonly IRegionManager _regionManager;
		private readonly IDialogService _dialogService;
		private readonly ILicenseService _licenseService;
		private readonly ILogger _logger;

		private DelegateCommand<string>? _closeCommand;
		private DelegateCommand<string>? _doneCommand;
		private DelegateCommand<string>? _copyCodeCommand;
		private DelegateCommand<string>? _generateNewCodeCommand;
		private string? _mbCode;
		private bool _codeExpired;
		private bool _isGenerating;
		private TimeSpan _progressSeconds;
		private double _progressPercentage;
		/// <summary>
		/// Replaced on each new request, so cancelling it stops only the countdown that is already
		/// running, and the next response gets a live token.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource = new();
		private TimeSpan _timeout;
		/// <summary>
		/// Read once at construction. If it is null, every _uiContext?.Send is skipped, so neither
		/// the countdown updates nor the error dialog appear.
		/// </summary>
		private readonly SynchronizationContext? _uiContext = SynchronizationContext.Current;


		public GenerateMBCodeViewModel(
			IEventAggregator eventAggregator, 
			IDialogService dialogService, 
			IRegionManager regionManager,
			ILicenseService licenseService,
			ILoggerFactory loggerFactory)
        {
			_eventAggregator = eventAggregator;
			_licenseService = licenseService;
			_regionManager = regionManager;
			_dialogService = dialogService;
			_logger = loggerFactory.CreateLogger<LicenseService>();
			// Stays subscribed until OnNavigatedFrom, so every response raised until then reaches
			// this instance.
			_licenseService.MBCodeGenerationResponse += OnMBCodeGenerationResponse;
		}

		public DelegateCommand<string> CloseCommand => _closeCommand ?? (_closeCommand = new DelegateCommand<string>(OnCloseCommand));

		public DelegateCommand<string> DoneCommand => _doneCommand ?? (_doneCommand = new DelegateCommand<string>(OnDoneCommand).
			ObservesCanExecute(() => CanExecute));

		/// <summary>
		/// Copy also needs time left, so it turns off once the countdown reaches zero.
		/// </summary>
		public DelegateCommand<string> CopyCodeCommand => _copyCodeCommand ?? (_copyCodeCommand = new DelegateCommand<string>(OnCopyCodeCommand).
			ObservesCanExecute(() => CanExecuteCopyCode));

		public DelegateCommand<string> GenerateNewCodeCommand => _generateNewCodeCommand ?? (_generateNewCodeCommand = new DelegateCommand<string>(OnGenerateNewCodeCommand).
			ObservesCanExecute(() => CanExecute));

		public bool KeepAlive => false;

		public string? MBCode
		{
			get => _mbCode;
			set => SetProperty(ref _mbCode, value);
		}

		public bool CodeExpired
		{
			get => _codeExpired;
			set => SetProperty(ref _codeExpired, value);
		}

		public bool IsGenerating
		{
			get => _isGenerating;
			set { 
				SetProperty(ref _isGenerating, value);
				// CanExecute and CanExecuteCopyCode are computed and raise no change notice of
				// their own, so the commands are told to query them again here.
				DoneCommand?.RaiseCanExecuteChanged();
				CopyCodeCommand?.RaiseCanExecuteChanged();
				GenerateNewCodeCommand?.RaiseCanExecuteChanged();
			} 
		}

		public bool CanExecuteCopyCode => !IsGenerating && ProgressSeconds.TotalSeconds > 0;

		public bool CanExecute => !IsGenerating;

		public TimeSpan ProgressSeconds
		{
			get => _progressSeconds;
			set => SetProperty(ref _progressSeconds, value);
		}

		public double ProgressPercentage
		{
			get => _progressPercentage;
			set
			{
				SetProperty(ref _progressPercentage, value);
			}
		}

		/// <summary>
		/// Called after navigated to this ViewModel.
		/// </summary>
		/// <param name="navigationContext"></param>
		public void OnNavigatedTo(NavigationContext? navigationContext)
        {
			// Set before the request so the buttons stay disabled until a successful response
			// clears it.
			IsGenerating = true;
			_licenseService.GenerateOneTimeCode();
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
			// Pairs with the subscription in the constructor. KeepAlive is false, so this instance
			// is not reused after navigating away.
			_licenseService.MBCodeGenerationResponse -= OnMBCodeGenerationResponse;
		}

		/// <summary>
		/// Close dialog.
		/// </summary>
		/// <param name="automationId">Item that called this event.</param>
		private void OnCloseCommand(string? automationId)
		{
			_eventAggregator.GetEvent<CloseSecondaryModalEvent>().
					Publish();
			_eventAggregator.GetEvent<ShowRefreshSeatsEvent>().
				Publish();
		}

		/// <summary>
		/// Close dialog and check the license state.
		/// </summary>
		/// <param name="automationId">Item that called this event.</param>
		private void OnDoneCommand(string? automationId)
        {
            _eventAggregator.GetEvent<CloseSecondaryModalEvent>().
				Publish();
			_eventAggregator.GetEvent<ShowRefreshSeatsEvent>().
				Publish();
			// Runs after both modal events, so the license state is read again once the dialog is
			// closed.
			_licenseService.Check();
		}

		/// <summary>
		/// Send MBCode to clipboard.
		/// </summary>
		/// <param name="automationId">Item that called this event.</param>
		private void OnCopyCodeCommand(string? automationId)
		{
			// Copies the code with its "MB-" prefix included.
			System.Windows.Clipboard.SetText(MBCode);
		}

		/// <summary>
		/// Generate a new MBCode.
		/// </summary>
		/// <param name="automationId">Item that called this event.</param>
		private void OnGenerateNewCodeCommand(string? automationId)
		{
			IsGenerating = true;
			CodeExpired = false;
			// Cancelling ends the running Task.Delay with TaskCanceledException, so the old
			// countdown does not mark the code expired. It also leaves the new countdown's
			// percentage alone.
			_cancellationTokenSource.Cancel();
			_cancellationTokenSource = new CancellationTokenSource();
			_licenseService.GenerateOneTimeCode();
		}

		private async void OnMBCodeGenerationResponse(MBCodeData responseData)
		{
			// Cleared first so that a failed response leaves no old code or progress on screen.
			MBCode = null;
			ProgressSeconds = TimeSpan.Zero;
			ProgressPercentage = 0;

			if (responseData.ReturnCode == Draberia.Protection.Interop._ReturnCode.rcOk)
            {
				MBCode = "MB-" + responseData.MBCode;

				double seconds = 75;
				// The parsed time is compared with local DateTime.Now. For example, 90.4 seconds
				// left rounds up to 91. If the time has already passed, seconds is zero or less,
				// the countdown loop is skipped, and the code is marked expired at once.
				bool success = DateTime.TryParse(responseData.ExpirationTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime expirationTime);
				if (success)
                {
					var timespan = expirationTime - DateTime.Now;
					seconds = Math.Ceiling(timespan.TotalSeconds);
				}
				else
                {
					// Without a readable time, the countdown still runs, using the 75 seconds set
					// above.
					_logger.LogError("The one time code expiration time could not be read. Defaulting to 75 seconds timeout.");
				}

				_timeout = TimeSpan.FromSeconds(seconds);
				ProgressSeconds = _timeout;
				IsGenerating = false;

				// Both arguments are the same value because HandleProgressAsync overwrites
				// currentSecond anyway. The await finishes when the countdown ends or is
				// cancelled.
				await HandleProgressAsync(seconds, seconds, _cancellationTokenSource.Token);
				return;
			}

			_logger.LogError($"GenerateOneTimeCode failed and returned code {responseData.ReturnCode}.");

			// Show error dialog
			DialogParameters dialogParameters = new()
			{
				{ "header", TranslationService.GetValue("MBCodeError") },
				{ "body",  TranslationService.GetValue("MBCodeGenerateError")  + $"\n\n{TranslationService.GetValue("ErrorCode")}: " + responseData.ReturnCode },
				{ "buttonTextPrimary", TranslationService.GetValue("Ok") },
				{ "buttonResultPrimary", ButtonResult.OK },
				{ "title", TranslationService.GetValue("MBCodeError") },
				{ "height", 220},
				{ "width", 430},
				{ "showSecondaryButton", false},
				{ "automationID", "dialogMBCodeError"},
			};

			// Send runs the dialog on the captured context and waits. When the dialog closes, its
			// callback moves the region back to OS selection.
			_uiContext?.Send(delegate
			{
				_dialogService.ShowDialog("SimpleDialog", dialogParameters, (r) =>
				{
					_regionManager.RequestNavigate("MainWindowSecondaryModalRegion", "SelectOSView");
				});
			}, null);
		}

		private async Task HandleProgressAsync(double secondsUntilExpire, double currentSecond, CancellationToken cancellationToken)
		{
			bool isCancelled = false;
			// For example, 75 seconds gives about 1.333 per tick, so after 75 ticks the sum is
			// close to 100. The final block then sets exactly 100.
			var percentagePerSecond = 100.0 / secondsUntilExpire;
			// The cast is safe because seconds was already rounded up to a whole number, or is the
			// default of 75.
			currentSecond = (int) secondsUntilExpire;

			try
			{
				while (!cancellationToken.IsCancellationRequested && currentSecond > 0)
				{
					// A cancel during this wait throws TaskCanceledException, which the catch
					// below handles, so the expiry block is skipped.
					await Task.Delay(1000, cancellationToken);
					currentSecond--;
					// Runs on the UI context and waits there. The lambda reads currentSecond after
					// the decrement, so the display goes 74, 73, … 0.
					_uiContext?.Send(x =>
					{
						ProgressSeconds = TimeSpan.FromSeconds(currentSecond);
						ProgressPercentage += percentagePerSecond;
					}, null);
				};
			}
			catch (TaskCanceledException)
			{
				isCancelled = true;
			}

			// A cancel that lands while the UI update is pending ends the loop without an exception,
			// so the token is checked again here.
			if (!isCancelled && !cancellationToken.IsCancellationRequested)
			{
				_uiContext?.Send(x =>
				{
					ProgressPercentage = 100;
					ProgressSeconds = TimeSpan.Zero;
					DoneCommand?.RaiseCanExecuteChanged();
					CopyCodeCommand?.RaiseCanExecuteChanged();
					// Set last, after the commands have been told to query again, so Copy is
					// disabled at zero before the expired state shows.
					CodeExpired = true;
				}, null);
			}
		}
	}
}
