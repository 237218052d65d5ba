/*
 * Restores a window's saved size, position and maximized state when its native handle is created,
 * saves them when it closes, and re-fits the main window after display settings change. On
 * SourceInitialized the stored layout is read from the layout service, matched to a screen by
 * device name (falling back to the primary screen), and clamped into that screen's scaled working
 * area. The handle captured there is used at Closing to read the placement through the OS
 * facilities and store it with the current screen's device name. LoggerFactory is read in
 * OnAttached, so it needs a value by then.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Microsoft.Xaml.Behaviors;

using PelvaZo.Core.Interfaces;
using PelvaZo.Core.Models;
using SolsalixForms = System.Windows.Forms;

namespace PelvaZo.Behaviors
{
    public class WindowLayoutBehavior : Behavior<Window>
    {
        /// <summary>
        /// Upper bound for MinHeight: a working area shorter than this, e.g. 600, sets MinHeight to
        /// 600 instead, so the window can still fit.
        /// </summary>
        private const int PREFFERED_WINDOW_MIN_HEIGHT = 720;

        private ILogger _logger;

        /// <summary>
        /// Bindable from XAML; PositionWindow and Closing both do nothing when this is null.
        /// </summary>
        public static readonly DependencyProperty WindowLayoutServiceProperty =
            DependencyProperty.Register("WindowLayoutService", typeof(IWindowLayoutService), typeof(WindowLayoutBehavior));

        public static readonly DependencyProperty OsFacilitiesProperty =
            DependencyProperty.Register("OsFacilities", typeof(IOSFacilities), typeof(WindowLayoutBehavior));

        public static readonly DependencyProperty LoggerFactoryProperty =
            DependencyProperty.Register("LoggerFactory", typeof(ILoggerFactory), typeof(WindowLayoutBehavior));

        public IWindowLayoutService WindowLayoutService
        {
            get { return (IWindowLayoutService)GetValue(WindowLayoutServiceProperty); }
            set { SetValue(WindowLayoutServiceProperty, value); }
        }

        public IOSFacilities OsFacilities
        {
            get { return (IOSFacilities)GetValue(OsFacilitiesProperty); }
            set { SetValue(OsFacilitiesProperty, value); }
        }

        public ILoggerFactory LoggerFactory
        {
            get { return (ILoggerFactory)GetValue(LoggerFactoryProperty); }
            set { SetValue(LoggerFactoryProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            _logger = LoggerFactory.CreateLogger<WindowLayoutBehavior>();
            // The window holds these handlers weakly, so its events do not keep the behavior
            // alive.
            WeakEventManager<Window, EventArgs>.AddHandler(AssociatedObject, "SourceInitialized", OnSourceInitialized);
            WeakEventManager<Window, CancelEventArgs>.AddHandler(AssociatedObject, "Closing", Closing);
            // SystemEvents is static and holds this handler strongly, which is why both
            // OnDetaching and Closing remove it.
            SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
        }

        protected override void OnDetaching()
        {
            SystemEvents.DisplaySettingsChanged -= OnDisplaySettingsChanged;
            base.OnDetaching();
        }

        private void OnSourceInitialized(object sender, EventArgs e)
        {
            if (sender is not Window window)
            {
                return;
            }

            PositionWindow(window);
            // Read after positioning; Closing skips saving while this is still zero.
            _windowHandle = new WindowInteropHelper(window).Handle;
            _logger.LogDebug($"Initialized window with handle [0x{_windowHandle:X16}]");
        }

        private void Closing(object sender, CancelEventArgs e)
        {
            // SystemEvents holds a static reference to this handler. Unsubscribing here, before
            // any early return, lets the behavior be released once the window closes.
            SystemEvents.DisplaySettingsChanged -= OnDisplaySettingsChanged;
            // Without services or a handle nothing is saved, so the previously stored layout stays
            // in effect.
            if (sender is not Window window || WindowLayoutService == null || OsFacilities == null || _windowHandle == IntPtr.Zero)
            {
                return;
            }

            // Current WPF bounds, passed as the fallback when no placement can be read for the
            // handle.
            var defaultPlacement = new WindowLayout
            {
                Width = window.Width,
                Height = window.Height,
                Top = window.Top,
                Left = window.Left
            };
            var scale = GetDpiScaling();
            var currentPlacement = OsFacilities.GetWindowPlacementOrDefault(_windowHandle, scale, defaultPlacement);
            // This device name is the key PositionWindow later matches against Screen.AllScreens.
            var screen = SolsalixForms.Screen.FromHandle(_windowHandle);
            var layoutToStore = new WindowLayout
            {
                DeviceName = screen.DeviceName,
                Width = currentPlacement.Width,
                Height = currentPlacement.Height,
                Top = currentPlacement.Top,
                Left = currentPlacement.Left,
                Maximized = window.WindowState == WindowState.Maximized
            };
            _logger.LogDebug($"Closing window: Top = [{currentPlacement.Top}] Left = [{currentPlacement.Left}] Width = [{currentPlacement.Width}] Height = [{currentPlacement.Height}] Maximized = [{currentPlacement.Maximized}]");
            WindowLayoutService.SetCurrentWindowLayout(layoutToStore);
        }

        private void PositionWindow(Window window, bool isRepositioning = false)
        {
            var storedLayout = WindowLayoutService?.GetCurrentWindowLayout();
            // No stored layout or no device name means the window keeps its default startup
            // position.
            if (string.IsNullOrEmpty(storedLayout?.DeviceName))
            {
                return;
            }

            // Case-insensitive match; if the saved screen is gone, the primary screen is used.
            var screen = SolsalixForms.Screen.AllScreens.FirstOrDefault(x => string.Equals(x.DeviceName, storedLayout.DeviceName, StringComparison.CurrentCultureIgnoreCase)) ??
                        SolsalixForms.Screen.AllScreens.FirstOrDefault(x => x.Primary);
            if (screen == null)
            {
                return;
            }

            var scale = GetDpiScaling();
            // Screen reports device pixels; multiplying by the device-to-WPF scale converts to WPF
            // units, e.g. at 150% the scale is 1/1.5, so a working area 2880 wide becomes 1920.
            var workingArea = new Rectangle(
                (int)Math.Floor(screen.WorkingArea.Left * scale),
                (int)Math.Floor(screen.WorkingArea.Top * scale),
                (int)Math.Floor(screen.WorkingArea.Width * scale),
                (int)Math.Floor(screen.WorkingArea.Height * scale));

            var layout = GetOnScreenLayout(workingArea, storedLayout);

            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Top = layout.Top;
            window.Left = layout.Left;
            window.Width = layout.Width;
            window.MinHeight = workingArea.Height < PREFFERED_WINDOW_MIN_HEIGHT ? workingArea.Height : PREFFERED_WINDOW_MIN_HEIGHT;
            window.Height = layout.Height;
            // On a display change the user's current maximized or normal state is left as it is.
            if (!isRepositioning)
            {
                window.WindowState = layout.Maximized ? WindowState.Maximized : WindowState.Normal;
            }

            _logger.LogDebug($"Positioning window: Top = [{layout.Top}] Left = [{layout.Left}] Width = [{layout.Width}] Height = [{layout.Height}] Maximized = [{layout.Maximized}]");
        }

        /// <summary>
        /// Clamps the stored size to the working area, then returns it unchanged if fully inside,
        /// moves it to the top-left corner if it has no overlap, or slides it in by the hidden
        /// amount otherwise. Example: area (0,0,1920,1040), stored Left 1800, Top 100, 400x300; the
        /// intersection is 120 wide, so Left becomes 1800 + (120 - 400) = 1520 and the right edge
        /// lands at 1920.
        /// </summary>
        private WindowLayout GetOnScreenLayout(Rectangle workingArea, WindowLayout storedLayout)
        {
            // Ensure the stored layout fits within the current work area
            var boundedWidth = Math.Min(workingArea.Width, storedLayout.Width);
            var boundedHeight = Math.Min(workingArea.Height, storedLayout.Height);

            var layoutToOpen = new Rectangle(
                (int)Math.Round(storedLayout.Left, MidpointRounding.AwayFromZero),
                (int)Math.Round(storedLayout.Top, MidpointRounding.AwayFromZero),
                (int)Math.Round(boundedWidth, MidpointRounding.AwayFromZero),
                (int)Math.Round(boundedHeight, MidpointRounding.AwayFromZero));

            var checkedLayout = new WindowLayout
            {
                Width = layoutToOpen.Width,
                Height = layoutToOpen.Height,
                Top = layoutToOpen.Top,
                Left = layoutToOpen.Left,
                Maximized = storedLayout.Maximized
            };

            // Stored layout was fully contained, we're done!
            if (workingArea.Contains(layoutToOpen))
            {
                return checkedLayout;
            }

            // Ok, not on-screen completely, but is it really really badly mangled?
            var intersection = Rectangle.Intersect(workingArea, layoutToOpen);
            // Window lies wholly outside the working area, so its stored position is discarded.
            if (intersection.IsEmpty)
            {
                checkedLayout.Top = workingArea.Top;
                checkedLayout.Left = workingArea.Left;
                return checkedLayout;
            }

            // Partially off-screen, we need to move it just far enough in until it's fully contained.
            var yOffset = layoutToOpen.Top < workingArea.Top ? -1 : 1;
            var xOffset = layoutToOpen.Left < workingArea.Left ? -1 : 1;
            // If the workspace dimension is less than the original, then the window must be moved to the
            // beginning of that dimension so that the window is as large as required.
            checkedLayout.Left = (workingArea.Width < storedLayout.Width) ? workingArea.Left : layoutToOpen.Left + ((intersection.Width - layoutToOpen.Width) * xOffset);
            checkedLayout.Top = (workingArea.Height < storedLayout.Height) ? workingArea.Top : layoutToOpen.Top + ((intersection.Height - layoutToOpen.Height) * yOffset);

            return checkedLayout;
        }


        /// <summary>
        /// Zero until SourceInitialized runs.
        /// </summary>
        private nint _windowHandle;

        private double GetDpiScaling()
        {
            // M11 is the horizontal device-to-WPF factor; 1.0 is used when the window has no
            // presentation source yet.
            return PresentationSource.FromVisual(AssociatedObject)?.CompositionTarget?.TransformFromDevice.M11 ?? 1.0;
        }

        private void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            // Only the application's main window is repositioned, whichever window this behavior
            // is attached to.
            var window = Application.Current.MainWindow;
            if (window is not PelvaZo.Views.MainWindow)
            {
                return;
            }

            PositionWindow(window, true);
        }
    }
}
