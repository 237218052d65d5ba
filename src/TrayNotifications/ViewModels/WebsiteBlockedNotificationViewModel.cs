/*
 * Backs the tray notification shown for a blocked website. It carries a header, a body, up to two
 * action buttons and the block details: domain, IP address, port, type and file. OnNotify copies
 * everything from the navigation parameters, replaces a missing or null detail or button text with
 * an empty string, and enables each button only when its text is non-empty. Button commands flag
 * the close as user-driven, close the notification through the tray notification service with a
 * cta1_clicked or cta2_clicked source and the button name, then run the stored callback.
 * Auto-dismissal writes all five block details to the log.
 */
using System;
using Microsoft.Extensions.Logging;
using PelvaZo.Services.Interfaces;
using PelvaZo.Tray.Interfaces;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace PelvaZo.TrayNotifications.ViewModels
{
    public class WebsiteBlockedNotificationViewModel : BindableBase, INotificationAware
    {
        private readonly ICustomTrayNotificationService _customTrayNotificationService;
        private readonly ILogger _logger;

        /// <summary>
        /// Commands are created on first access through ??= and cached, so bindings always get the
        /// same instance.
        /// </summary>
        private DelegateCommand? _closeCommand;
        private DelegateCommand? _autoDismissedCommand;
        private DelegateCommand? _primaryButtonClickedCommand;
        private DelegateCommand? _secondaryButtonClickedCommand;

        private string _body = string.Empty;
        private string _header = string.Empty;
        /// <summary>
        /// Starts false and only the close and button handlers set it to true; auto-dismissal
        /// leaves it false.
        /// </summary>
        private bool _closedByUserInteraction = false;

        /// <summary>
        /// Each button has its text, name, callback and visibility flag; OnNotify fills in the name
        /// and callback only when the text is non-empty.
        /// </summary>
        private string _buttonTextPrimary = string.Empty;
        private string _buttonNamePrimary = string.Empty;
        private Action? _buttonActionPrimary;
        private bool _showPrimaryButton;

        private string _buttonTextSecondary = string.Empty;
        private string _buttonNameSecondary = string.Empty;
        private Action? _buttonActionSecondary;
        private bool _showSecondaryButton;

        /// <summary>
        /// The block details are declared nullable, but OnNotify always stores a string in them, an
        /// empty one when the parameter is missing or null.
        /// </summary>
        private string? _domain;
        private string? _ipAddress;
        private string? _port;
        private string? _type;
        private string? _file;

        public WebsiteBlockedNotificationViewModel(
            ICustomTrayNotificationService customTrayNotificationService,
            ILoggerFactory loggerFactory)
        {
            _customTrayNotificationService = customTrayNotificationService;
            _logger = loggerFactory.CreateLogger<WebsiteBlockedNotificationViewModel>();
        }

        public DelegateCommand CloseCommand => _closeCommand ??= new DelegateCommand(CloseClicked);

        public DelegateCommand AutoDismissedCommand => _autoDismissedCommand ??= new DelegateCommand(AutoDismissed);

        public DelegateCommand PrimaryButtonClickedCommand => _primaryButtonClickedCommand ??= new DelegateCommand(PrimaryButtonClicked);

        public DelegateCommand SecondaryButtonClickedCommand => _secondaryButtonClickedCommand ??= new DelegateCommand(SecondaryButtonClicked);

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

        public string Body
        {
            get => _body;
            set => SetProperty(ref _body, value);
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

        public string? Domain
        {
            get => _domain;
            set => SetProperty(ref _domain, value);
        }

        public string? IPAddress
        {
            get => _ipAddress;
            set => SetProperty(ref _ipAddress, value);
        }

        public string? Port
        {
            get => _port;
            set => SetProperty(ref _port, value);
        }

        public string? Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        public string? File
        {
            get => _file;
            set => SetProperty(ref _file, value);
        }

        public void OnNotify(NavigationParameters parameters)
        {
            Body = parameters.GetValue<string>("body");
            Header = parameters.GetValue<string>("header");
            ButtonTextPrimary = parameters.GetValue<string>("buttonTextPrimary") ?? string.Empty;
            ButtonTextSecondary = parameters.GetValue<string>("buttonTextSecondary") ?? string.Empty;
            // Each detail falls back to an empty string, so after OnNotify none of the five detail
            // properties is null.
            Domain = parameters.GetValue<string>("domain") ?? string.Empty;
            IPAddress = parameters.GetValue<string>("ipAddress") ?? string.Empty;
            Port = parameters.GetValue<string>("port") ?? string.Empty;
            Type = parameters.GetValue<string>("type") ?? string.Empty;
            File = parameters.GetValue<string>("file") ?? string.Empty;

            // The two buttons are checked independently. For example, a primary text with no
            // secondary text shows only the first button and leaves the second callback null.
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
        }

        private void AutoDismissed()
        {
            // All five details are logged; any that were missing show as empty because of the
            // fallback in OnNotify.
            _logger.Info($"Website Blocked Notification auto dismissed. Details Domain: {Domain} Ip Address: {IPAddress} Port: {Port} Type: {Type} File: {File}");
        }

        private void CloseClicked()
        {
            // The flag is set before closing, so it is already true during the close request;
            // close passes an empty button name and runs no callback.
            ClosedByUserInteraction = true;

            _customTrayNotificationService.CloseCurrentNotification("close_clicked", string.Empty);
        }

        private void PrimaryButtonClicked()
        {
            ClosedByUserInteraction = true;

            // The close request goes out before the callback, so the callback runs after the
            // notification has been asked to close; ?. skips it when none was stored.
            _customTrayNotificationService.CloseCurrentNotification("cta1_clicked", _buttonNamePrimary);
            _buttonActionPrimary?.Invoke();
        }

        private void SecondaryButtonClicked()
        {
            ClosedByUserInteraction = true;

            // This follows the same order as the primary handler, tagged cta2_clicked and using
            // the secondary name.
            _customTrayNotificationService.CloseCurrentNotification("cta2_clicked", _buttonNameSecondary);
            _buttonActionSecondary?.Invoke();
        }
    }
}
