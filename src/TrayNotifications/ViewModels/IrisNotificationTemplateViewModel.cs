/*
 * Shows a toast notification whose content comes from a template and a message passed in through
 * navigation parameters. OnNotify must run first: it stores the message and sets Template, whose
 * setter raises change notifications for Header, Body, the three calls to action and ImageUrl, all
 * computed from the template. The button commands run the call to action at the matching position,
 * close the notification through the tray service with a reason code, and report the message
 * closed to the target service. Auto-dismiss only reports the message closed, and ThemeChanged
 * events make the view re-read ImageUrl so the image follows the current theme.
 */
using System;
using System.Linq;

using Microsoft.Extensions.Logging;

using PelvaZo.Core.Enums;
using PelvaZo.Core.Events;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Iris.Interfaces;
using PelvaZo.Services.Iris.Models.ControlStatementChain;
using PelvaZo.Tray.Interfaces;

using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace PelvaZo.TrayNotifications.ViewModels
{
    /// <summary>
    /// This view model class supports the template display which is configured for Iris Toast notifications.  
    /// It takes a message object to populate the content.  Due to the large number of parameters that are 
    /// received, we store the message from the navigation parameters in a locally managed object.
    /// </summary>
    public class IrisNotificationTemplateViewModel : BindableBase, INotificationAware
    {
        private readonly ICustomTrayNotificationService _customTrayNotificationService;
        private readonly IMBSettings _mbSettings;
        private readonly IEventAggregator _eventAggregator;
        private readonly IIrisCommandService _irisCommandService;
        private readonly ILogger _logger;
        private readonly IIrisTargetService _irisTargetService;

        private DelegateCommand _closeCommand;
        private DelegateCommand _autoDismissedCommand;
        private DelegateCommand _primaryButtonClickedCommand;
        private DelegateCommand _secondaryButtonClickedCommand;
        private DelegateCommand _tertiaryButtonClickedCommand;

        /// <summary>
        /// Backing field for Template. ExecuteIrisCommandServiceCTA reads it directly rather than
        /// through the property.
        /// </summary>
        private Template _template;
        /// <summary>
        /// Filled straight from the navigation parameters by TryGetValue in OnNotify, with no
        /// change notification. Every command handler reads _message.Id, so OnNotify must have
        /// stored a message before any command runs.
        /// </summary>
        private Message _message;
        private bool _closedByUserInteraction;

        public IrisNotificationTemplateViewModel(ICustomTrayNotificationService customTrayNotificationService,
                                                   IMBSettings mbSettings,
                                                   IEventAggregator eventAggregator,
                                                   IIrisCommandService irisCommandService,
                                                   ILoggerFactory loggerFactory,
                                                   IIrisTargetService irisTargetService)
        {
            _customTrayNotificationService = customTrayNotificationService;
            _mbSettings = mbSettings;
            _eventAggregator = eventAggregator;
            _irisCommandService = irisCommandService;
            _logger = loggerFactory.CreateLogger<IrisNotificationTemplateViewModel>();
            LoggerFactory = loggerFactory;
            _irisTargetService = irisTargetService;
            // Subscribed once per instance, in the constructor. The handler ignores the event
            // payload and re-reads the theme from settings when ImageUrl is evaluated.
            _eventAggregator.GetEvent<ThemeChanged>().Subscribe(OnThemeChanged);
        }

        public ILoggerFactory LoggerFactory { get; }

        /// <summary>
        /// Each command is created on first access and then cached, so repeated bindings get the
        /// same instance.
        /// </summary>
        public DelegateCommand CloseCommand =>
            _closeCommand ??= new DelegateCommand(CloseClicked);
        public DelegateCommand AutoDismissedCommand =>
            _autoDismissedCommand ??= new DelegateCommand(AutoDismissed);
        public DelegateCommand PrimaryButtonClickedCommand =>
            _primaryButtonClickedCommand ??= new DelegateCommand(PrimaryButtonClicked);
        public DelegateCommand SecondaryButtonClickedCommand =>
            _secondaryButtonClickedCommand ??= new DelegateCommand(SecondaryButtonClicked);
        public DelegateCommand TertiaryButtonClickedCommand =>
            _tertiaryButtonClickedCommand ??= new DelegateCommand(TertiaryButtonClicked);


        /// <summary>
        /// Set to true by the close and call-to-action paths but not by auto-dismiss, so it tells
        /// user closes apart from timeouts.
        /// </summary>
        public bool ClosedByUserInteraction
        {
            get => _closedByUserInteraction;
            private set => SetProperty(ref _closedByUserInteraction, value);
        }

        public Template Template
        {
            get => _template;
            private set
            {
                // SetProperty only notifies when the reference changes, but the derived properties
                // below are notified on every assignment, because they have no fields of their own
                // and are computed from the template.
                SetProperty(ref _template, value);
                RaisePropertyChanged(nameof(Header));
                RaisePropertyChanged(nameof(Body));
                RaisePropertyChanged(nameof(FirstCta));
                RaisePropertyChanged(nameof(SecondCta));
                RaisePropertyChanged(nameof(ThirdCta));
                RaisePropertyChanged(nameof(ImageUrl));
            }
        }

        /// <summary>
        /// Yields null when the template, its header list or the first entry is missing. Only the
        /// first header is used, and the same applies to Body.
        /// </summary>
        public string Header => Template?.Headers?.FirstOrDefault()?.Name;
        public string Body => Template?.Bodies?.FirstOrDefault()?.Name;
        /// <summary>
        /// Calls to action are matched by their Position value, not by list order. For a list
        /// holding positions [2, 1], FirstCta is the second element. A position with no entry gives
        /// null.
        /// </summary>
        public CallToAction FirstCta => Template?.CallsToAction?.FirstOrDefault(x => x.Position == 1);
        public CallToAction SecondCta => Template?.CallsToAction?.FirstOrDefault(x => x.Position == 2);
        public CallToAction ThirdCta => Template?.CallsToAction?.FirstOrDefault(x => x.Position == 3);

        public string ImageUrl
        {
            get
            {
                Image image = Template?.Images?.FirstOrDefault();

                // With no image, the binding gets an empty string rather than null.
                if (image == null)
                {
                    return string.Empty;
                }

                var mbSettings = _mbSettings.GetModel<ApplicationSettings>();
                string themeKey = mbSettings.Theme;
                // The theme is compared to "dark" ignoring case, so "Dark" selects DarkUrl. Any
                // other value, including null, selects LightUrl.
                return string.Equals(themeKey, "dark", StringComparison.InvariantCultureIgnoreCase) ? image.DarkUrl : image.LightUrl;
            }
        }

        /// <summary>
        /// Checks in order: a null parameter set is logged and throws, then a missing "message" or
        /// "template" key throws InvalidOperationException. The message is stored before the
        /// template is checked, so a failed template lookup still replaces _message.
        /// </summary>
        public void OnNotify(NavigationParameters parameters)
        {
            if (parameters is null)
            {
                _logger.Error("No navigation parameters have been provided");
                throw new NullReferenceException("No navigation parameters have been provided");
            }

            if (!parameters.TryGetValue("message", out _message))
            {
                throw new InvalidOperationException("No Iris message has been provided");
            }

            if (!parameters.TryGetValue("template", out Template template))
            {
                throw new InvalidOperationException("No template has been provided");
            }

            // A "template" key that is present but holds null throws, so Template is never set to
            // null here.
            Template = template ?? throw new NullReferenceException("Provided template is null");
        }

        private void AutoDismissed()
        {
            _logger.Info("Iris Toast Notification auto dismissed. Details " +
                            $"MessageId: {_message.Id}"
            );
            // Unlike the click handlers, this neither closes the notification through the tray
            // service nor sets ClosedByUserInteraction.
            _irisTargetService.ToasterMessageClosed(_message.Id);
        }

        private void CloseClicked()
        {
            ClosedByUserInteraction = true;
            _customTrayNotificationService.CloseCurrentNotification("close_clicked", string.Empty);
            _irisTargetService.ToasterMessageClosed(_message.Id);
        }

        private void PrimaryButtonClicked()
        {
            // The call to action runs before the notification is closed. Each button passes its
            // fixed position (1, 2 or 3) and its own reason code to the close call.
            ExecuteIrisCommandServiceCTA(1);
            _customTrayNotificationService.CloseCurrentNotification("cta1_clicked", string.Empty);
            _irisTargetService.ToasterMessageClosed(_message.Id);
        }

        private void SecondaryButtonClicked()
        {
            ExecuteIrisCommandServiceCTA(2);
            _customTrayNotificationService.CloseCurrentNotification("cta2_clicked", string.Empty);
            _irisTargetService.ToasterMessageClosed(_message.Id);
        }

        private void TertiaryButtonClicked()
        {
            ExecuteIrisCommandServiceCTA(3);
            _customTrayNotificationService.CloseCurrentNotification("cta3_clicked", string.Empty);
            _irisTargetService.ToasterMessageClosed(_message.Id);
        }

        private void OnThemeChanged(Theme theme)
        {
            RaisePropertyChanged(nameof(ImageUrl));
        }

        /// <summary>
        /// Looks up the call to action again at click time, so it follows the template current at
        /// the moment of the click. If the template has no calls to action or none at this
        /// position, null is passed to Execute.
        /// </summary>
        private void ExecuteIrisCommandServiceCTA(int position)
        {
            ClosedByUserInteraction = true;
            var cta = _template.CallsToAction?.FirstOrDefault(x => x.Position == position);
            _irisCommandService.Execute(_message, cta);
        }
    }
}
