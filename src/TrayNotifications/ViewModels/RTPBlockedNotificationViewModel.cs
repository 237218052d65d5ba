/*
 * Shows a "blocked" toast whose header, body, button labels and item details (type, name, path)
 * are copied from navigation parameters in OnNotify. Each of the two buttons is shown only when
 * its label is non-empty, and only then are its callback and name read. Clicking close or a button
 * marks the toast as closed by the user and asks the tray service to close it with a reason code.
 * A button click then runs that button's callback. Auto-dismiss only logs the item details.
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

    public class RTPBlockedNotificationViewModel : BindableBase, INotificationAware
    {
        private readonly ICustomTrayNotificationService _customTrayNotificationService;
        private readonly ILogger _logger;
        private DelegateCommand _closeCommand;
        private DelegateCommand _autoDismissedCommand;
        private DelegateCommand _primaryButtonClickedCommand;
        private DelegateCommand _secondaryButtonClickedCommand;

        /// <summary>
        /// Empty and false defaults keep the view blank and both buttons hidden until OnNotify
        /// fills them.
        /// </summary>
        private string _body = "";
        private string _header = "";
        private string _buttonTextPrimary = "";
        private string _buttonNamePrimary = "";
        private string _buttonTextSecondary = "";
        private string _buttonNameSecondary = "";
        private bool _showPrimaryButton = false;
        private bool _showSecondaryButton = false;
        /// <summary>
        /// Left null when the matching button is not shown, which is why the click handlers invoke
        /// these with ?.
        /// </summary>
        private Action _buttonActionPrimary;
        private Action _buttonActionSecondary;

        private string _type;
        private string _name;
        private string _path;

        private bool _closedByUserInteraction;

        public RTPBlockedNotificationViewModel(
            ICustomTrayNotificationService customTrayNotificationService,
            ILoggerFactory loggerFactory)
        {
            _customTrayNotificationService = customTrayNotificationService;
            _logger = loggerFactory.CreateLogger<RTPBlockedNotificationViewModel>();
        }

        public DelegateCommand CloseCommand =>
            _closeCommand ??= new DelegateCommand(CloseClicked);

        public DelegateCommand AutoDismissedCommand =>
            _autoDismissedCommand ??= new DelegateCommand(AutoDismissed);

        public DelegateCommand PrimaryButtonClickedCommand =>
            _primaryButtonClickedCommand ??= new DelegateCommand(PrimaryButtonClicked);

        public DelegateCommand SecondaryButtonClickedCommand =>
            _secondaryButtonClickedCommand ??= new DelegateCommand(SecondaryButtonClicked);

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

        public string Type
        {
            get => _type;
            set => SetProperty(ref _type, value);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string Path
        {
            get => _path;
            set => SetProperty(ref _path, value);
        }

        public void OnNotify(NavigationParameters parameters)
        {
            // Header and body are not defaulted to "" like the values below, so they keep whatever
            // the parameters return, including null.
            Body = parameters.GetValue<string>("body");
            Header = parameters.GetValue<string>("header");

            ButtonTextPrimary = parameters.GetValue<string>("buttonTextPrimary") ?? "";
            ButtonTextSecondary = parameters.GetValue<string>("buttonTextSecondary") ?? "";
            Type = parameters.GetValue<string>("type") ?? "";
            Name = parameters.GetValue<string>("name") ?? "";
            Path = parameters.GetValue<string>("path") ?? "";

            // A button appears only when its label has text. For example, a "buttonTextPrimary" of
            // "" or a missing one leaves ShowPrimaryButton false and never reads
            // "buttonActionPrimary" or "buttonNamePrimary". These flags and fields are only ever
            // set here, never cleared.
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

        /// <summary>
        /// Only logs the item details. It leaves ClosedByUserInteraction false and does not call
        /// the tray service.
        /// </summary>
        private void AutoDismissed()
        {
            _logger.Info("RTP Blocked Notification auto dismissed. Details " +
                            $"Type: {Type} " +
                            $"Name: {Name} " +
                            $"Path: {Path}"
            );
        }

        private void CloseClicked()
        {
            ClosedByUserInteraction = true;
            // Closing passes an empty button name, while the button handlers pass the name read in
            // OnNotify.
            _customTrayNotificationService.CloseCurrentNotification("close_clicked", string.Empty);
        }

        /// <summary>
        /// The toast is closed before the callback runs. The button name passed to the tray service
        /// is null if "buttonNamePrimary" was not supplied.
        /// </summary>
        private void PrimaryButtonClicked()
        {
            ClosedByUserInteraction = true;
            _customTrayNotificationService.CloseCurrentNotification("cta1_clicked", _buttonNamePrimary);
            _buttonActionPrimary?.Invoke();
        }
        /// <summary>
        /// Same order as the primary button: set the flag, close with reason "cta2_clicked" and the
        /// secondary button name, then invoke the secondary callback if one was stored.
        /// </summary>
        private void SecondaryButtonClicked()
        {
            ClosedByUserInteraction = true;
            _customTrayNotificationService.CloseCurrentNotification("cta2_clicked", _buttonNameSecondary);
            _buttonActionSecondary?.Invoke();
        }
    }

}
