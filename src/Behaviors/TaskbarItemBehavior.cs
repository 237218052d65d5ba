/*
 * Mirrors the scan state onto the window's taskbar button. Once the window loads, it reads the
 * current scan state from the scan service and then follows state-change events from the event
 * aggregator. Each state is mapped to a taskbar progress state and a description. The window and
 * the scan service, event aggregator and scanner navigator properties must all be set by the time
 * Loaded fires, or the behavior does nothing. Before hooking Loaded at all, it probes for the
 * taskbar COM object, so when that probe fails the taskbar is left untouched. Closing the threats
 * page resets the button to its plain state.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Shell;
using PelvaZo.Core;
using PelvaZo.Events;
using PelvaZo.Navigation;
using PelvaZo.Services;
using PelvaZo.Services.Interfaces;
using Microsoft.Extensions.Logging;
using Microsoft.Xaml.Behaviors;
using Prism.Events;

namespace PelvaZo.Behaviors
{
	/// <summary>
	/// Attached behaviors to display the status of the scan on the tasbar.
	/// </summary>
	public class TaskbarItemBehavior : Behavior<Window>
	{
		public static readonly DependencyProperty EventAggregatorProperty = DependencyProperty.Register(
			"EventAggregator", typeof(IEventAggregator), typeof(TaskbarItemBehavior));

		public IEventAggregator EventAggregator
		{
			get => (IEventAggregator) GetValue(EventAggregatorProperty);
			set => SetValue(EventAggregatorProperty, value);
		}

		public static readonly DependencyProperty ScanServiceProperty = DependencyProperty.Register(
			"ScanService", typeof(IScanService), typeof(TaskbarItemBehavior));

		public IScanService ScanService
		{
			get => (IScanService) GetValue(ScanServiceProperty);

			set => SetValue(ScanServiceProperty, value);
		}

		public static readonly DependencyProperty ScannerNavigatorProperty = DependencyProperty.Register(
			"ScannerNavigator", typeof(IScannerNavigator), typeof(TaskbarItemBehavior));

		public IScannerNavigator ScannerNavigator
		{
			get => (IScannerNavigator) GetValue(ScannerNavigatorProperty);

			set => SetValue(ScannerNavigatorProperty, value);
		}

		public static readonly DependencyProperty LoggerFactoryProperty = DependencyProperty.Register(
			"LoggerFactory", typeof(ILoggerFactory), typeof(TaskbarItemBehavior));

		public ILoggerFactory LoggerFactory
		{
			get => (ILoggerFactory) GetValue(LoggerFactoryProperty);

			set => SetValue(LoggerFactoryProperty, value);
		}

		/// <summary>
		/// Created lazily by the Logger property from LoggerFactory on first use.
		/// </summary>
		private ILogger<TaskbarItemBehavior> _logger;

		protected override void OnAttached()
		{
			base.OnAttached();
			// When the COM probe fails, the Loaded and Unloaded handlers are never wired, so no
			// TaskbarItemInfo is created or updated.
			if (!CheckTaskBarList())
				return;

			AssociatedObject.Loaded += OnLoaded;
			AssociatedObject.Unloaded += OnUnloaded;
		}

		protected override void OnDetaching()
		{
			AssociatedObject.Loaded -= OnLoaded;
			AssociatedObject.Unloaded -= OnUnloaded;
			base.OnDetaching();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// The window and all three of these services are required; if any is unset at load
			// time, nothing is subscribed and the taskbar keeps its current state.
			if (AssociatedObject == null || ScanService == null || EventAggregator == null || ScannerNavigator == null)
				return;

			// SetState writes through TaskbarItemInfo without a null check, so one must exist
			// before the first status update.
			if (AssociatedObject.TaskbarItemInfo == null)
				AssociatedObject.TaskbarItemInfo = new TaskbarItemInfo();

			// Shows the state the scan is already in, since the events below only report later
			// transitions.
			SetCurrentStatus(ScanService.GetScanState());
			// Both handlers are delivered on the UI thread because they write to the window's
			// TaskbarItemInfo.
			EventAggregator.GetEvent<ShowThreatsPageChanged>().Subscribe(OnActivateThreatsActionPage, ThreadOption.UIThread);
			EventAggregator.GetEvent<ScanStateOrPhaseChangedEvent>().Subscribe(payload => SetCurrentStatus(payload.ScanState), ThreadOption.UIThread);
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			if (AssociatedObject == null)
				return;
			AssociatedObject.Loaded -= OnLoaded;
			AssociatedObject.Unloaded -= OnUnloaded;
		}

		/// <summary>
		/// Caches the logger after the first call that returns one, so later calls reuse it instead
		/// of asking the factory again.
		/// </summary>
		private ILogger<TaskbarItemBehavior> Logger => _logger ??= LoggerFactory.CreateLogger<TaskbarItemBehavior>();

		private void SetCurrentStatus(ScanState scanState)
		{
			switch (scanState)
			{
				case ScanState.START_NEW:
					SetState(TaskbarItemProgressState.Indeterminate);
					break;
				case ScanState.PAUSING_FORCED:
					SetState(TaskbarItemProgressState.Paused);
					break;
				case ScanState.INACTIVE:
				case ScanState.FINISHED:
					// Error is shown only when a finished or inactive scan found threats,
					// auto-clean is off and the navigator's ShowThreatsPage flag is set. Example:
					// 3 threats, AutoClean false and ShowThreatsPage true give Error; the same
					// with AutoClean true gives None.
					if (ScanService != null && ScanService.GetScanDetails().NumThreatsDetected > 0 && !ScanService.AutoClean() && ScannerNavigator.ShowThreatsPage)
						SetState(TaskbarItemProgressState.Error);
					else
						SetState(TaskbarItemProgressState.None);
					break;
				case ScanState.STOPPING:
				case ScanState.ACTIVE:
				default:
					SetState(TaskbarItemProgressState.None);
					break;
			}
		}

		private void SetState(TaskbarItemProgressState state)
		{
			// The progress state is set first, then its matching value and description; Paused and
			// Error use 1 to fill the whole bar in that state.
			AssociatedObject.TaskbarItemInfo.ProgressState = state;
			switch (state)
			{
				case TaskbarItemProgressState.Indeterminate:
					AssociatedObject.TaskbarItemInfo.ProgressValue = 0;
					// The description is the program name, a dash separator and a translated
					// status string.
					AssociatedObject.TaskbarItemInfo.Description = CommonStrings.ProgramName + " - " + TranslationService.GetValue("ScanInProgressDots");
					break;
				case TaskbarItemProgressState.Paused:
					AssociatedObject.TaskbarItemInfo.ProgressValue = 1;
					AssociatedObject.TaskbarItemInfo.Description = CommonStrings.ProgramName + " - " + TranslationService.GetValue("ScanPaused");
					break;
				case TaskbarItemProgressState.Error:
					AssociatedObject.TaskbarItemInfo.ProgressValue = 1;
					AssociatedObject.TaskbarItemInfo.Description = CommonStrings.ProgramName + " - " + TranslationService.GetValue("Threatsdetected");
					break;
				case TaskbarItemProgressState.None:
				default:
					AssociatedObject.TaskbarItemInfo.ProgressValue = 0;
					AssociatedObject.TaskbarItemInfo.Description = CommonStrings.ProgramName;
					break;
			}
		}

		private void OnActivateThreatsActionPage(bool threatsPageOpen)
		{
			// Only closing the threats page clears the button; opening it leaves the current state
			// shown.
			if (!threatsPageOpen)
				SetState(TaskbarItemProgressState.None);
		}

		/// <summary>
		/// Checks that the system has the [ITaskbarList] COM interface.
		/// It's always supposed to be there, but you never know.
		/// </summary>
		private bool CheckTaskBarList()
		{
			try
			{
				// Resolving the CLSID gives null when the class is not registered, which is logged
				// and treated as unsupported.
				var type = Type.GetTypeFromCLSID(Guid.Parse("56FDF344-FD6D-11d0-958A-006097C9A090"));
				if (type == null)
				{
					Logger?.Warning("Could not find type for the [ITaskbarList] interface");
					return false;
				}

				if (Activator.CreateInstance(type) is not ITaskbarList list)
				{
					Logger?.Warning("Could not create instance for [ITaskbarList] interface");
					return false;
				}

				// HrInit is marked PreserveSig, so a failure comes back as an HRESULT rather than
				// an exception; the instance is released at once because it was only needed for
				// the probe.
				var hr = list.HrInit();
				Marshal.FinalReleaseComObject(list);
				list = null;

				return hr == 0; // S_OK
			}
			catch (Exception err) when (err is COMException or InvalidComObjectException or TypeLoadException)
			{
				// Only COM and type-loading errors are caught and turned into false; any other
				// exception propagates out of OnAttached.
				Logger?.Warning(err);
				return false;
			}
		}

		/// <summary>
		/// COM calls go by method order, so the methods are declared in slot order even though only
		/// HrInit is called here.
		/// </summary>
		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("56FDF342-FD6D-11d0-958A-006097C9A090")]
		private interface ITaskbarList
		{
			[PreserveSig]
			int HrInit();

			void AddTab(IntPtr handle);

			void DeleteTab(IntPtr handle);

			void ActivateTab(IntPtr handle);

			void SetActiveAlt(IntPtr handle);
		}
	}
}
