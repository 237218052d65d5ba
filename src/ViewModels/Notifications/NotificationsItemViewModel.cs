/*
 * Presents one stored notification in the notification center. The title, message and local date
 * are recomputed from the raw notification on every read, and the Today, Yesterday or Older group
 * label comes from comparing that date with the current local day. Read state is copied once when
 * the item is built; after that only the setter changes it. The commands pass deletion and marking
 * on to the notifications manager and never change this item's own state, so any visible change
 * has to come back through the manager.
 */
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Notifications;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using PelvaZo.UICommon;
using System;
using PelvaZo.Core.Events;

namespace PelvaZo.ViewModels.Notifications
{
    /// <summary>
    /// Single Notification view data.
    /// </summary>
    public class NotificationsItemViewModel : BindableBase
    {
        private DelegateCommand _deleteCommand;
        private DelegateCommand _markAsReadCommand;
        private bool _isLastItemInGroup;
        private bool _isRead;
        private readonly IRawNotification _rawNotification;
        private readonly INotificationsManager _notificationsManager;
        private readonly Action _notificationAction;


        /// <summary>
        /// notificationAction may be null, in which case marking as read skips straight to the
        /// read-state check.
        /// </summary>
        public NotificationsItemViewModel(IRawNotification rawNotification, INotificationsManager notificationsManager, IEventAggregator eventAggregator, Action notificationAction)
        {
            _rawNotification = rawNotification;
            _notificationsManager = notificationsManager;
            _notificationAction = notificationAction;

            // Re-raises Date and its group when the system clock changes so bindings that depend on
            // the date re-evaluate; the subscription is never removed here, so it lives as long as
            // the aggregator keeps it.
            eventAggregator.GetEvent<SystemTimeChangedEvent>().Subscribe(() =>
            {
                RaisePropertyChanged(nameof(Date));
                RaisePropertyChanged(nameof(NotificationGroup));
            });

            // The raw IsRead flag is read only here, so later read changes must arrive through the
            // IsRead setter.
            IsRead = rawNotification.IsRead;
            // Title, Message, Date and NotificationGroup are computed properties with no backing
            // fields, so raising them is the only way bindings learn about their values.
            RaisePropertyChanged(nameof(Title));
            RaisePropertyChanged(nameof(Message));
            RaisePropertyChanged(nameof(Date));
            RaisePropertyChanged(nameof(NotificationGroup));
        }

        public string Id => _rawNotification.ID;

        public string Title => GetTitle(_rawNotification.NotificationType);

        public string Message => GetMessage(_rawNotification.NotificationType);

        // Stored in UTC; shown and grouped in local time, like the local today it meets.
        public DateTime Date => _rawNotification.TimeStamp.ToLocalTime();

        /// <summary>
        /// Set from outside by the list view model so the view can style the final entry of each
        /// date group differently.
        /// </summary>
        public bool IsLastItemInGroup
        {
            get => _isLastItemInGroup;
            set => SetProperty(ref _isLastItemInGroup, value);
        }

        public bool IsRead
        {
            get => _isRead;
            set => SetProperty(ref _isRead, value);
        }

        private string GetTitle(NotificationType type)
        {
            
            string title = NotificationUtils.GetTitle(type);

            // The category suffix needs both the matching type value and a
            // WebsiteBlockedNotification instance. If the cast fails, the plain title is kept.
            if (type == NotificationType.WebsiteBlocked && _rawNotification is WebsiteBlockedNotification notification)
            {
                title = $"{title} {NotificationUtils.GetMWACThreatCategory((MWACThreatCategory)notification.ThreatCategory)}";
            }

            return title;
        }

        private static string GetMessage(NotificationType type)
        {
            return NotificationUtils.GetDescription(type);
        }


        /// <summary>
        /// Evaluated against the clock on every read, which is why the time-change subscription
        /// re-raises it. For example, an item from the previous calendar day gives a whole-day span
        /// of 1.0 and returns Yesterday, while one from two days back gives 2.0 and returns Older.
        /// </summary>
        public string NotificationGroup
        {
            get
            {
                var today = DateTime.Now.Date;
                var notificationDate = Date.Date;
                var timespan = today - notificationDate;

                // A future timestamp gives a negative span, which also lands here as Today.
                if (timespan.TotalDays < 1.0)
                {
                    return TranslationService.GetValue("Today");
                }

                if (timespan.TotalDays < 2.0)
                {
                    return TranslationService.GetValue("Yesterday");
                }

                return TranslationService.GetValue("Older");
            }
        }

        public DelegateCommand DeleteCommand
        {
            // Created once on first access and reused afterwards.
            get { return _deleteCommand ?? (_deleteCommand = new DelegateCommand(OnDelete)); }
        }

        public DelegateCommand MarkAsReadCommand
        {
            get { return _markAsReadCommand ?? (_markAsReadCommand = new DelegateCommand(OnMarkAsRead)); }
        }


        private void OnDelete()
        {
            _notificationsManager.Remove(_rawNotification.ID);
        }

        /// <summary>
        /// The navigation action runs even if the item is already read. The manager call is made
        /// only for unread items, and IsRead is not set here.
        /// </summary>
        private void OnMarkAsRead()
        {
            _notificationAction?.Invoke();

            if (!IsRead)
                _notificationsManager.MarkAsRead(_rawNotification.ID);
        }
    }
}
