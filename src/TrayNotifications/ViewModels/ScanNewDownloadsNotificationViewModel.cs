/*
 * Backs a tray notification with a header, a body, an optional icon and at most one action button.
 * OnNotify copies values from the navigation parameters into bindable properties, and it shows the
 * button only when the parameters carry button text for it. The close command and the
 * primary-button command both mark the notification as closed by the user. Both then ask the tray
 * notification service to close it, tagging the request with a source string, and the primary path
 * afterwards runs the caller-supplied callback. Auto-dismissal only writes a log line.
 */
using System;
using Microsoft.Extensions.Logging;
using PelvaZo.Core;
using PelvaZo.Services.Interfaces;
using PelvaZo.Tray.Interfaces;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace PelvaZo.TrayNotifications.ViewModels
{
    public class ScanNewDownloadsNotificationViewModel : BindableBase, INotificationAware
    {
        private readonly ICustomTrayNotificationService _customTrayNotificationService;
        private readonly ILogger _logger;

        /// <summary>
        /// Each command is created on first access through ??= and then cached, so every binding to
        /// a command property gets the same instance.
        /// </summary>
        private DelegateCommand? _closeCommand;
        private DelegateCommand? _autoDismissedCommand;
        private DelegateCommand? _primaryButtonClickedCommand;
        /// <summary>
        /// The primary button's callback and name are stored by OnNotify only when button text is
        /// present; otherwise they stay null and empty.
        /// </summary>
        private Action? _buttonActionPrimary;

        private string _body = string.Empty;
        private string _header = string.Empty;
        private NotificationIcon _notificationIcon;
        private string _automationId = string.Empty;
        /// <summary>
        /// Starts false and only the close and button handlers set it to true; auto-dismissal
        /// leaves it false.
        /// </summary>
        private bool _closedByUserInteraction = false;

        private string _buttonTextPrimary = string.Empty;
        private string _buttonNamePrimary = string.Empty;
        private bool _showPrimaryButton;

        public ScanNewDownloadsNotificationViewModel(
            ICustomTrayNotificationService customTrayNotificationService,
            ILoggerFactory loggerFactory)
        {
            _customTrayNotificationService = customTrayNotificationService;
            _logger = loggerFactory.CreateLogger<ScanNewDownloadsNotificationViewModel>();
        }

        public DelegateCommand CloseCommand => _closeCommand ??= new DelegateCommand(CloseClicked);

        public DelegateCommand AutoDismissedCommand => _autoDismissedCommand ??= new DelegateCommand(AutoDismissed);

        public DelegateCommand PrimaryButtonClickedCommand => _primaryButtonClickedCommand ??= new DelegateCommand(PrimaryButtonClicked);

        public bool ClosedByUserInteraction
        {
            get => _closedByUserInteraction;
            private set => SetProperty(ref _closedByUserInteraction, value);
        }

        public NotificationIcon NotificationIcon
        {
            get => _notificationIcon;
            set => SetProperty(ref _notificationIcon, value);
        }

        public string Header
        {
            get => _header;
            set => SetProperty(ref _header, value);
        }

        public string Body
        {
            get => _body;
            set => SetProperty(ref _body, value);
        }

        public string AutomationId
        {
            get => _automationId;
            set => SetProperty(ref _automationId, value);
        }

        public string ButtonTextPrimary
        {
            get => _buttonTextPrimary;
            set => SetProperty(ref _buttonTextPrimary, value);
        }

        public bool ShowPrimaryButton
        {
            get => _showPrimaryButton;
            set => SetProperty(ref _showPrimaryButton, value);
        }

        public void OnNotify(NavigationParameters parameters)
        {
            Body = parameters.GetValue<string>("body");
            Header = parameters.GetValue<string>("header");
            AutomationId = parameters.GetValue<string>("automationID");
            // The ?? turns a null result into an empty string, so the IsNullOrEmpty check below
            // treats missing and blank text alike and keeps the button hidden.
            ButtonTextPrimary = parameters.GetValue<string>("buttonTextPrimary") ?? string.Empty;

            // The icon is assigned only when the key exists; without it the property keeps its
            // current value, which starts as the enum's default.
            if (parameters.ContainsKey("notificationIcon"))
            {
                NotificationIcon = parameters.GetValue<NotificationIcon>("notificationIcon");
            }
            if (!string.IsNullOrEmpty(ButtonTextPrimary))
            {
                ShowPrimaryButton = true;
                _buttonActionPrimary = parameters.GetValue<Action>("buttonActionPrimary");
                _buttonNamePrimary = parameters.GetValue<string>("buttonNamePrimary");
            }
        }

        private void AutoDismissed()
        {
            _logger.Info("Scan New Downloads Notification auto dismissed.");
        }

        private void CloseClicked()
        {
            // The flag is set before the service call, so it already reads true while the close
            // request runs; close sends an empty button name and runs no callback.
            ClosedByUserInteraction = true;

            _customTrayNotificationService.CloseCurrentNotification("close_clicked", string.Empty);
        }

        private void PrimaryButtonClicked()
        {
            ClosedByUserInteraction = true;

            // The notification is asked to close before the callback runs, and the stored button
            // name goes with the cta1_clicked source; ?. skips the call when no callback was
            // stored.
            _customTrayNotificationService.CloseCurrentNotification("cta1_clicked", _buttonNamePrimary);

            _buttonActionPrimary?.Invoke();
        }
    }
}
