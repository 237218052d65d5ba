/*
 * Shows one tray popup at a time and reports its lifetime through two events. Show builds the
 * window on the WPF dispatcher, records its id and window as current under _lock, shows it and
 * raises NotificationDisplayed. CloseCurrentNotification, the window's Closed event and the
 * auto-dismiss timer all end in Close. Close acts only while the id is still current, so the first
 * close wins and NotificationClosed is raised once per notification.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using PelvaZo.Services.Interfaces;
using Prism.Ioc;
using Prism.Mvvm;

namespace PelvaZo.Tray.Interfaces
{
    /// <summary>
    /// The tray notification popup: the notification's view, given its parameters, in a small
    /// top-most window at the corner of the work area, until a button, the window or the
    /// auto-dismiss timeout closes it. Without WPF (tests) the current notification and the events
    /// work, and no window opens.
    /// </summary>
    public class CustomTrayNotificationService : ICustomTrayNotificationService
    {
        private const string AutoDismissedReason = "auto_dismissed";
        private const string WindowClosedReason = "window_closed";
        private const double ScreenMargin = 8;
        /// <summary>
        /// The type is looked up by name with throwOnError false, so a host without
        /// PresentationFramework gets false here instead of an exception, and Show then skips every
        /// window call.
        /// </summary>
        private static readonly bool HasWpf = Type.GetType("System.Windows.Application, PresentationFramework", false) != null;

        private readonly IContainerProvider _container;
        private readonly object _lock = new object();
        /// <summary>
        /// Null when nothing is shown; Close compares ids against it so that late or repeated
        /// closes of a notification are ignored.
        /// </summary>
        private string _currentId;
        // A Window, kept as object so that this class loads without WPF.
        private object _window;

        public CustomTrayNotificationService(IContainerProvider container)
        {
            _container = container;
        }

        public event Action<string> NotificationDisplayed;
        public event Action<string, string, string> NotificationClosed;

        public void Show(ITrayNotificationParameters notification)
        {
            string id = notification.TrayConfiguration.Id.ToString();
            // Built before the lock is taken, so the lock is never held across the blocking
            // dispatcher call.
            object window = HasWpf ? CreateWindow(id, notification) : null;
            lock (_lock)
            {
                _currentId = id;
                _window = window;
            }

            if (window != null)
            {
                ShowWindow(window);
            }

            // Raised even when no window exists, for example without WPF or when
            // Application.Current is null.
            NotificationDisplayed?.Invoke(id);
        }

        public void CloseCurrentNotification(string closeReason, string ctaName)
        {
            string id;
            lock (_lock)
            {
                id = _currentId;
            }

            Close(id, closeReason, ctaName);
        }

        /// <summary>Closes the notification if it is still the current one.</summary>
        private void Close(string id, string closeReason, string ctaName)
        {
            object window;
            lock (_lock)
            {
                // Closing the window below raises Closed, which calls Close again with the same
                // id; by then _currentId is null, so that second call returns here.
                if (id == null || id != _currentId)
                {
                    return;
                }

                _currentId = null;
                window = _window;
                _window = null;
            }

            // Done outside the lock because the close runs on the dispatcher thread and its Closed
            // handler takes the lock again.
            if (window != null)
            {
                CloseWindow(window);
            }

            NotificationClosed?.Invoke(id, closeReason, ctaName);
        }

        /// <summary>
        /// Yields null when there is no Application.Current; Dispatcher.Invoke runs the builder
        /// synchronously on the UI thread and returns its result.
        /// </summary>
        private object CreateWindow(string id, ITrayNotificationParameters notification) => Application.Current?.Dispatcher.Invoke(() =>
        {
            // Prism's locator attaches a view model only if the view has no DataContext yet, so
            // OnNotify reaches either the locator's view model or the one the view set itself.
            var view = _container.Resolve<object>(notification.ViewName);
            ViewModelLocationProvider.AutoWireIfEmpty(view);
            if (view is FrameworkElement { DataContext: INotificationAware notificationAware })
            {
                notificationAware.OnNotify(notification.NavigationParameters);
            }

            var window = new Window
            {
                Content = view,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                SizeToContent = SizeToContent.WidthAndHeight,
                Topmost = true,
                ShowInTaskbar = false,
                ShowActivated = false
            };
            // Size is known only after layout, so the window is placed on each resize: with a work
            // area right edge of 1920, a width of 360 and the margin of 8, Left is 1552.
            window.SizeChanged += (_, _) =>
            {
                var workArea = SystemParameters.WorkArea;
                window.Left = workArea.Right - window.ActualWidth - ScreenMargin;
                window.Top = workArea.Bottom - window.ActualHeight - ScreenMargin;
            };
            window.Closed += (_, _) => Close(id, WindowClosedReason, string.Empty);

            var options = notification.TrayConfiguration;
            // Without AutoDismiss, or with a timeout of zero or less, only a button or the window
            // itself closes the popup; a TimeoutDuration of 5000 closes it after 5 seconds.
            if (options.AutoDismiss && options.TimeoutDuration > 0)
            {
                var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(options.TimeoutDuration) };
                timer.Tick += (_, _) => Close(id, AutoDismissedReason, string.Empty);
                window.Closed += (_, _) => timer.Stop();
                timer.Start();
            }

            return window;
        });

        /// <summary>
        /// Both helpers cast back to Window and marshal onto its dispatcher, so callers on any
        /// thread can use them.
        /// </summary>
        private static void ShowWindow(object window) => ((Window)window).Dispatcher.Invoke(((Window)window).Show);

        private static void CloseWindow(object window) => ((Window)window).Dispatcher.Invoke(((Window)window).Close);
    }
}
