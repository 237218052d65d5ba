/*
 * Backs the welcome tray notification, which shows a header, a list of detail lines and one
 * primary button. OnNotify copies every value from the navigation parameters without conditions,
 * including two callbacks: one for the primary button and one for the close button. Both commands
 * flag the close as user-driven, close the notification through the tray notification service, and
 * then run their callback, so here the close button can also trigger work. Auto-dismissal only
 * logs and runs neither callback.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using PelvaZo.Services.Interfaces;
using PelvaZo.Tray.Interfaces;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace PelvaZo.TrayNotifications.ViewModels
{
    public class WelcomeToMb5NotificationViewModel : BindableBase, INotificationAware
    {
        private readonly ICustomTrayNotificationService _customTrayNotificationService;
        private readonly ILogger _logger;

        /// <summary>
        /// Each command is built on first access via ??= and reused for every later binding.
        /// </summary>
        private DelegateCommand? _closeCommand;
        private DelegateCommand? _autoDismissedCommand;
        private DelegateCommand? _primaryButtonClickedCommand;

        private Action? _buttonActionPrimary;
        /// <summary>
        /// This callback runs after a close-button click has asked the service to close the
        /// notification; it stays null when the parameters supply none.
        /// </summary>
        private Action? _buttonActionClose;
        private string _header = string.Empty;
        private string _automationId = string.Empty;
        /// <summary>
        /// Starts false and only the close and primary handlers set it to true; auto-dismissal
        /// leaves it false.
        /// </summary>
        private bool _closedByUserInteraction = false;
        /// <summary>
        /// Detail lines for display, taken from the details parameter; the value may be null.
        /// </summary>
        private List<string>? _details;

        private string _buttonTextPrimary = string.Empty;
        private string _buttonNamePrimary = string.Empty;

        public WelcomeToMb5NotificationViewModel(
            ICustomTrayNotificationService customTrayNotificationService,
            ILoggerFactory loggerFactory)
        {
            _customTrayNotificationService = customTrayNotificationService;
            _logger = loggerFactory.CreateLogger<WelcomeToMb5NotificationViewModel>();
        }

        public DelegateCommand CloseCommand => _closeCommand ??= new DelegateCommand(CloseClicked);

        public DelegateCommand AutoDismissedCommand => _autoDismissedCommand ??= new DelegateCommand(AutoDismissed);

        public DelegateCommand PrimaryButtonClickedCommand => _primaryButtonClickedCommand ??= new DelegateCommand(PrimaryButtonClicked);

        public bool ClosedByUserInteraction
        {
            get => _closedByUserInteraction;
            private set => SetProperty(ref _closedByUserInteraction, value);
        }

        public string Header
        {
            get => _header;
            set => SetProperty(ref _header, value);
        }

        public string AutomationId
        {
            get => _automationId;
            set => SetProperty(ref _automationId, value);
        }

        public List<string>? Details
        {
            get => _details;
            set => SetProperty(ref _details, value);
        }

        public string ButtonTextPrimary
        {
            get => _buttonTextPrimary;
            set => SetProperty(ref _buttonTextPrimary, value);
        }

        public void OnNotify(NavigationParameters parameters)
        {
            Header = parameters.GetValue<string>("header");
            AutomationId = parameters.GetValue<string>("automationID");
            // There is no empty-text check or visibility flag here, so the primary button's text,
            // name and callback are read whatever the text holds.
            ButtonTextPrimary = parameters.GetValue<string>("buttonTextPrimary");
            Details = parameters.GetValue<List<string>>("details");

            _buttonActionPrimary = parameters.GetValue<Action>("buttonActionPrimary");
            _buttonActionClose = parameters.GetValue<Action>("buttonActionClose");
            _buttonNamePrimary = parameters.GetValue<string>("buttonNamePrimary");
        }

        private void AutoDismissed()
        {
            _logger.Info("Welcome To MB5 Notification auto dismissed.");
        }

        private void CloseClicked()
        {
            // The flag is set first, then the close request goes out with source close_clicked and
            // an empty name, and only then does the optional close callback run.
            ClosedByUserInteraction = true;

            _customTrayNotificationService.CloseCurrentNotification("close_clicked", string.Empty);

            _buttonActionClose?.Invoke();
        }

        private void PrimaryButtonClicked()
        {
            ClosedByUserInteraction = true;

            // The stored button name goes with the cta1_clicked source; ?. skips the callback when
            // none was supplied.
            _customTrayNotificationService.CloseCurrentNotification("cta1_clicked", _buttonNamePrimary);
            _buttonActionPrimary?.Invoke();
        }
    }
}
