/*
 * Routes the window's system Close command, such as the title-bar close button or Alt+F4, to a
 * bound command instead of letting the window close on its own. A hook is added to the window's
 * message processing once its handle exists and removed when the window starts closing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Xaml.Behaviors;

namespace PelvaZo.Behaviors
{
	/// <summary>
	/// Handle special case for window that is notified of closing/closed through WM_SYSCOMMAND.
	/// </summary>
	public class WindowCloseBehavior : Behavior<Window>
	{
		public static readonly DependencyProperty CloseWindowCommandProperty = DependencyProperty.Register(
			"CloseWindowCommand", typeof(ICommand), typeof(WindowCloseBehavior));

		private const int WM_SYSCOMMAND = 0x0112;
		private const int SC_CLOSE = 0xF060;

		private HwndSource _hwndSource;

		public ICommand CloseWindowCommand
		{
			get => (ICommand) GetValue(CloseWindowCommandProperty);
			set => SetValue(CloseWindowCommandProperty, value);
		}

		protected override void OnAttached()
		{
			base.OnAttached();

			// WPF bug: HwndSource will throw exception accessing handle unless window is initialized already.
			WeakEventManager<Window, EventArgs>.AddHandler(AssociatedObject, "SourceInitialized", OnSourceInitialized);
			WeakEventManager<Window, CancelEventArgs>.AddHandler(AssociatedObject, "Closing", Closing);
		}

		private void OnSourceInitialized(object sender, EventArgs e)
		{
			if (sender is not Window window)
				return;

			// Runs only after SourceInitialized, so the window handle is valid when the HwndSource
			// is looked up.
			_hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
			_hwndSource.AddHook(WndProc);
		}

		private void Closing(object sender, CancelEventArgs e)
		{
			if (sender is not Window)
				return;

			// Removing the hook on Closing lets later system close messages go through normal
			// handling.
			_hwndSource?.RemoveHook(WndProc);
		}

		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// The system uses the low four bits of wParam, so they are masked off: 0xF061 & 0xFFF0
			// = 0xF060 still matches SC_CLOSE.
			if (msg == WM_SYSCOMMAND && (wParam.ToInt32() & 0xFFF0) == SC_CLOSE)
			{
				CloseWindowCommand.Execute(null);
				// Marking the message handled stops default processing, so the window closes only
				// if the command closes it.
				handled = true;
			}

			return IntPtr.Zero;
		}
	}
}
