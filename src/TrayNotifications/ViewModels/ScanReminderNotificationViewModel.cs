/*
 * Backs the scan reminder tray notification, which reads no parameters and offers a close button
 * and an open button. Both buttons go through ScanReminderAction, which marks the notification as
 * closed by the user and closes it through the tray notification service. It then stores the next
 * reminder time in the scan settings and publishes ScanReminderEvent. The open button also asks
 * for the main window to be opened after all of that. Auto-dismissal only logs and leaves the
 * stored reminder time as it was.
 */
using System;
using Microsoft.Extensions.Logging;
using PelvaZo.Core;
using PelvaZo.Core.Enums;
using PelvaZo.Core.Events;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Interfaces;
using PelvaZo.Tray.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace PelvaZo.TrayNotifications.ViewModels
{
    public class ScanReminderNotificationViewModel : BindableBase, INotificationAware
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IMBSettings _mbSettings;
        private readonly ICustomTrayNotificationService _customTrayNotificationService;
        private readonly ILogger _logger;

        private DelegateCommand? _closeCommand;
        private DelegateCommand? _autoDismissedCommand;
        private DelegateCommand? _openCommand;

        /// <summary>
        /// Starts false and only ScanReminderAction sets it to true, so an auto-dismissed reminder
        /// keeps it false.
        /// </summary>
        private bool _closedByUserInteraction = false;

        public ScanReminderNotificationViewModel(
            IEventAggregator eventAggregator,
            IMBSettings mbSettings,
            ICustomTrayNotificationService customTrayNotificationService,
            ILoggerFactory loggerFactory)
        {
            _eventAggregator = eventAggregator;
            _mbSettings = mbSettings;
            _customTrayNotificationService = customTrayNotificationService;
            _logger = loggerFactory.CreateLogger<ScanReminderNotificationViewModel>();
        }

        public DelegateCommand CloseCommand => _closeCommand ??= new DelegateCommand(CloseClicked);

        public DelegateCommand AutoDismissedCommand => _autoDismissedCommand ??= new DelegateCommand(AutoDismissed);

        public DelegateCommand OpenCommand => _openCommand ??= new DelegateCommand(OpenButtonClicked);

        public bool ClosedByUserInteraction
        {
            get => _closedByUserInteraction;
            private set => SetProperty(ref _closedByUserInteraction, value);
        }

        public void OnNotify(NavigationParameters parameters)
        {
            // There are no currently any parameters that need setting.
        }

        private void AutoDismissed()
        {
            _logger.Info("Scan Reminder Notification auto dismissed.");
        }

        private void CloseClicked()
        {
            ScanReminderAction(string.Empty, "close_clicked");
        }

        private void OpenButtonClicked()
        {
            // TimeSpan.FromDays(1).TotalSeconds is 86400, so pressing Open schedules the next
            // reminder one day later whatever the configured interval is. The main window request
            // is published only after the settings update and the reminder event.
            ScanReminderAction("buttonOpen", "cta1_clicked", (int)TimeSpan.FromDays(1).TotalSeconds);

            _eventAggregator.GetEvent<MainWindowOpenRequested>()
                .Publish(OpenReason.NotifcationAction);
        }

        /// <summary>
        /// A remindInSec of 0 selects the configured interval in days, and any other value is an
        /// offset in seconds, so 0 cannot mean an immediate reminder. Example: with
        /// ScanReminderInterval 7, closing at 09:00 UTC sets the next reminder to 09:00 UTC seven
        /// days later.
        /// </summary>
        private void ScanReminderAction(string ctaName, string source, int remindInSec = 0)
        {
            ClosedByUserInteraction = true;
            _customTrayNotificationService.CloseCurrentNotification(source, ctaName);

            _mbSettings.AddOrUpdate<ScanSettings>(settings =>
            {
                // If remindInSec is provided, we will remind the user based on those seconds instead of the interval
                settings.NextScanReminderTimeUtc = remindInSec == 0
                        ? DateTime.UtcNow.AddDays(settings.ScanReminderInterval)
                        : DateTime.UtcNow.AddSeconds(remindInSec);
            });

            _eventAggregator.GetEvent<ScanReminderEvent>().Publish();
        }
    }
}
