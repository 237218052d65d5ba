/*
 * Backs a general-purpose tray notification with a header, a body, an optional icon and up to
 * three action buttons. OnNotify reads all display values from the navigation parameters. For each
 * button whose text is non-empty, it shows the button and stores that button's callback and name.
 * The three button commands share one pattern: flag the close as user-driven, close the current
 * notification through the tray notification service with source cta1_clicked, cta2_clicked or
 * cta3_clicked plus the stored name, then invoke the stored callback. Close sends close_clicked
 * with an empty name and runs no callback, and auto-dismissal logs the header.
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
    public class SimpleNotificationViewModel : BindableBase, INotificationAware
    {
        private readonly ICustomTrayNotificationService _customTrayNotificationService;
        private readonly ILogger _logger;

        /// <summary>
        /// Each command is built on first access via ??= and reused afterwards, so bound controls
        /// see one instance per command.
        /// </summary>
        private DelegateCommand? _closeCommand;
        private DelegateCommand? _autoDismissedCommand;
        private DelegateCommand? _primaryButtonClickedCommand;
        private DelegateCommand? _secondaryButtonClickedCommand;
        private DelegateCommand? _tertiaryButtonClickedCommand;

        private string _body = string.Empty;
        private string _header = string.Empty;
        private NotificationIcon _notificationIcon;
        private string _automationId = string.Empty;
        /// <summary>
        /// Starts false and only the close and button handlers set it to true; auto-dismissal
        /// leaves it false.
        /// </summary>
        private bool _closedByUserInteraction = false;

        /// <summary>
        /// Each button has four pieces: the text shown on it, a name sent with the close request, a
        /// callback run after closing, and a visibility flag. OnNotify fills in the last three only
        /// when the text is non-empty.
        /// </summary>
        private string _buttonTextPrimary = string.Empty;
        private string _buttonNamePrimary = string.Empty;
        private Action? _buttonActionPrimary;
        private bool _showPrimaryButton;

        private string _buttonTextSecondary = string.Empty;
        private string _buttonNameSecondary = string.Empty;
        private Action? _buttonActionSecondary;
        private bool _showSecondaryButton;

        private string _buttonTextTertiary = string.Empty;
        private string _buttonNameTertiary = string.Empty;
        private Action? _buttonActionTertiary;
        private bool _showTertiaryButton;

        public SimpleNotificationViewModel(
            ICustomTrayNotificationService customTrayNotificationService,
            ILoggerFactory loggerFactory)
        {
            _customTrayNotificationService = customTrayNotificationService;
            _logger = loggerFactory.CreateLogger<SimpleNotificationViewModel>();
        }

        public DelegateCommand CloseCommand => _closeCommand ??= new DelegateCommand(CloseClicked);

        public DelegateCommand AutoDismissedCommand => _autoDismissedCommand ??= new DelegateCommand(AutoDismissed);

        public DelegateCommand PrimaryButtonClickedCommand => _primaryButtonClickedCommand ??= new DelegateCommand(PrimaryButtonClicked);

        public DelegateCommand SecondaryButtonClickedCommand => _secondaryButtonClickedCommand ??= new DelegateCommand(SecondaryButtonClicked);

        public DelegateCommand TertiaryButtonClickedCommand => _tertiaryButtonClickedCommand ??= new DelegateCommand(TertiaryButtonClicked);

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

        public string ButtonTextSecondary
        {
            get => _buttonTextSecondary;
            set => SetProperty(ref _buttonTextSecondary, value);
        }

        public string ButtonTextTertiary
        {
            get => _buttonTextTertiary;
            set => SetProperty(ref _buttonTextTertiary, value);
        }

        public bool ShowPrimaryButton
        {
            get => _showPrimaryButton;
            set => SetProperty(ref _showPrimaryButton, value);
        }

        public bool ShowSecondaryButton
        {
            get => _showSecondaryButton;
            set => SetProperty(ref _showSecondaryButton, value);
        }

        public bool ShowTertiaryButton
        {
            get => _showTertiaryButton;
            set => SetProperty(ref _showTertiaryButton, value);
        }

        public void OnNotify(NavigationParameters parameters)
        {
            Body = parameters.GetValue<string>("body");
            Header = parameters.GetValue<string>("header");
            AutomationId = parameters.GetValue<string>("automationID");
            // Missing or null button text becomes an empty string here, and the three visibility
            // checks below test against that.
            ButtonTextPrimary = parameters.GetValue<string>("buttonTextPrimary") ?? string.Empty;
            ButtonTextSecondary = parameters.GetValue<string>("buttonTextSecondary") ?? string.Empty;
            ButtonTextTertiary = parameters.GetValue<string>("buttonTextTertiary") ?? string.Empty;

            // Only a present key replaces the icon; otherwise the previous value stays, which
            // starts as the enum default.
            if (parameters.ContainsKey("notificationIcon"))
            {
                NotificationIcon = parameters.GetValue<NotificationIcon>("notificationIcon");
            }
            // The buttons are handled independently. For example, parameters carrying only
            // buttonTextSecondary show the second button alone, while the first and third stay
            // hidden and keep null callbacks. A callback or name supplied without matching text is
            // never read.
            if (!string.IsNullOrEmpty(ButtonTextPrimary))
            {
                ShowPrimaryButton = true;
                _buttonActionPrimary = parameters.GetValue<Action>("buttonActionPrimary");
                _buttonNamePrimary = parameters.GetValue<string>("buttonNamePrimary");
            }
            if (!string.IsNullOrEmpty(ButtonTextSecondary))
            {
                ShowSecondaryButton = true;
                _buttonActionSecondary = parameters.GetValue<Action>("buttonActionSecondary");
                _buttonNameSecondary = parameters.GetValue<string>("buttonNameSecondary");
            }
            if (!string.IsNullOrEmpty(ButtonTextTertiary))
            {
                ShowTertiaryButton = true;
                _buttonActionTertiary = parameters.GetValue<Action>("buttonActionTertiary");
                _buttonNameTertiary = parameters.GetValue<string>("buttonNameTertiary");
            }
        }

        private void AutoDismissed()
        {
            // The header goes into the message so the log line shows which notification was
            // auto-dismissed.
            _logger.Info($"Simple Notification auto dismissed. Details Header: {Header}");
        }

        private void CloseClicked()
        {
            ClosedByUserInteraction = true;

            // Close passes an empty button name and, unlike the button handlers, runs no callback.
            _customTrayNotificationService.CloseCurrentNotification("close_clicked", string.Empty);
        }

        /// <summary>
        /// The flag is set first, then the notification is asked to close, then the callback runs.
        /// The secondary and tertiary handlers follow the same order with their own source tag and
        /// name.
        /// </summary>
        private void PrimaryButtonClicked()
        {
            ClosedByUserInteraction = true;

            _customTrayNotificationService.CloseCurrentNotification("cta1_clicked", _buttonNamePrimary);

            // ?. skips the call when no callback was stored, for instance when the button text was
            // empty.
            _buttonActionPrimary?.Invoke();
        }

        private void SecondaryButtonClicked()
        {
            ClosedByUserInteraction = true;

            _customTrayNotificationService.CloseCurrentNotification("cta2_clicked", _buttonNameSecondary);

            _buttonActionSecondary?.Invoke();
        }

        private void TertiaryButtonClicked()
        {
            ClosedByUserInteraction = true;

            _customTrayNotificationService.CloseCurrentNotification("cta3_clicked", _buttonNameTertiary);

            _buttonActionTertiary?.Invoke();
        }
    }
}
