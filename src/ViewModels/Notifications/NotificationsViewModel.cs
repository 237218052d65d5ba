/*
 * Runs the notification center screen. On navigation it builds item view models from the manager's
 * notification-center list, subscribes to the manager's item and bulk changes on the UI thread,
 * and announces that the center has opened. Incoming changes edit the Notifications collection,
 * and every collection change recomputes each group's last-item flag and NotificationsAvailable.
 * Closing through the command or navigating away runs Cleanup, which detaches the handler, empties
 * the list, disposes the subscriptions and announces the close. Each item gets an action, chosen
 * by its runtime type, that opens a detection history tab once a tamper-protection check passes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using PelvaZo.Enums;
using PelvaZo.Extensions;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Notifications;
using PelvaZo.UICommon;
using PelvaZo.Events;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using static PelvaZo.Core.Policies.PolicyEnums.Tamper;

namespace PelvaZo.ViewModels.Notifications
{
    public class NotificationsViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IPoliciesService _policiesService;
        private readonly IDialogService _dialogService;
        private readonly IAmplitudeService _amplitudeService;
        private readonly INotificationsManager _notificationsManager;
        private DelegateCommand _deleteAllCommand;
        private DelegateCommand _markAllAsReadCommand;
        private DelegateCommand<string> _closeNotificationsCenterCommand;
        /// <summary>
        /// Holds the disposables returned by the manager subscriptions. SubscribeToNotifications
        /// assigns a new list and UnsubscribeFromNotifications disposes and empties it.
        /// </summary>
        private List<IDisposable> _subscriptions = new List<IDisposable>();

        public NotificationsViewModel(IEventAggregator eventAggregator,
            IDialogService dialogService, INotificationsManager notificationsManager, IPoliciesService policiesService, IAmplitudeService amplitudeService)
        {
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            _notificationsManager = notificationsManager;
            _policiesService = policiesService;
            _amplitudeService = amplitudeService;
            // Starts as an empty collection so bindings see a non-null list before navigation,
            // when LoadNotifications replaces it.
            Notifications = new ObservableCollection<NotificationsItemViewModel>();
        }

        /// <summary>
        /// The list is loaded before subscribing so the live handlers act on the freshly built
        /// collection rather than the placeholder.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _amplitudeService.AddEvent("Show NotificationCenter");
            LoadNotifications();
            SubscribeToNotifications();
            _eventAggregator.GetEvent<NotificationsCenterOpenedEvent>().Publish();
        }

        public ObservableCollection<NotificationsItemViewModel> Notifications { get; private set; }

        public DelegateCommand DeleteAllCommand
        {
            get { return _deleteAllCommand ?? (_deleteAllCommand = new DelegateCommand(OnDeleteAll)); }
        }

        public DelegateCommand MarkAllAsReadCommand
        {
            get { return _markAllAsReadCommand ?? (_markAllAsReadCommand = new DelegateCommand(OnMarkAllAsRead)); }
        }

        public DelegateCommand<string> CloseNotificationsCenterCommand
        {
            get
            {
                return _closeNotificationsCenterCommand ??
                       (_closeNotificationsCenterCommand = new DelegateCommand<string>(CloseNotificationsCenter));
            }
        }

        /// <summary>
        /// Computed, so UpdateGroupItems raises it after every change to the collection.
        /// </summary>
        public bool NotificationsAvailable => Notifications?.Any() ?? false;

        /// <summary>
        /// Deletion goes through a confirmation dialog, so nothing is removed until the primary
        /// button is chosen.
        /// </summary>
        private void OnDeleteAll()
        {
            ShowDeletionDialog();
        }

        private void ShowDeletionDialog()
        {
            var parameters = new DialogParameters
            {
                {
                    "header",
                    TranslationService.GetValue("DeleteAllNotificationsTitle")
                },
                {
                    "body",
                    TranslationService.GetValue("DeleteAllNotificationsContent")
                },
                {
                    "buttonTextPrimary",
                    TranslationService.GetValue("DeleteAllNotificationsPrimaryButtonText")
                },
                {
                    "buttonTextSecondary",
                    TranslationService.GetValue("No")
                },
                {
                    "buttonResultPrimary",
                    ButtonResult.Yes
                },
                {
                    "buttonResultSecondary",
                    ButtonResult.No
                },
                {
                    "title",
                    "DeleteAllNotificationsTitle"
                },
                {
                    "height",
                    212
                },
                {
                    "width",
                    456
                },
                {
                    "automationID",
                    "dialogDeleteAllNotificationsConfirmation"
                }
            };

            // Only a Yes result calls RemoveAll. The collection is not cleared here;
            // OnItemsRemoved clears it when the DeletedAll bulk change comes back through the
            // subscription.
            _dialogService.ShowDialog("SimpleDialog", parameters, (result) =>
            {
                if (result.Result == ButtonResult.Yes)
                {
                    _notificationsManager.RemoveAll();
                }
            });
        }

        private void OnMarkAllAsRead()
        {
            // Items are not flagged here; OnItemsRead does that when the MarkedAsReadAll bulk
            // change arrives.
            _notificationsManager.MarkAllAsRead();
        }

        private void OnItemsRemoved()
        {
            // Clear raises a collection change, so UpdateGroupItems runs again and
            // NotificationsAvailable becomes false.
            Notifications.Clear();
        }

        private void OnItemsRead()
        {
            foreach (var item in Notifications)
            {
                item.IsRead = true;
            }
        }

        private void OnItemAdded(NotificationsItemViewModel item)
        {
            // New items go to the top, and the insertion triggers a group-flag recompute.
            Notifications.Insert(0, item);
        }

        private void OnItemRemoved(string id)
        {
            // Only the first item with a matching Id is removed.
            Notifications.Remove(Notifications.FirstOrDefault(data => data.Id == id));
        }

        private void OnItemRead(string id)
        {
            // Ids not present in the list are ignored.
            var item = Notifications.FirstOrDefault(data => data.Id == id);

            if (item != null)
                item.IsRead = true;

        }



        private void LoadNotifications()
        {
            IEnumerable<IRawNotification> notifications = _notificationsManager.GetNotificationCenterNotifications();

            // Items keep the order the manager returns. The handler is attached only after this
            // constructor fills the collection, so UpdateGroupItems is called explicitly once.
            Notifications = new ObservableCollection<NotificationsItemViewModel>(notifications.Select(CreateNotificationsItem));
            UpdateGroupItems();

            Notifications.CollectionChanged += OnNotificationsCollectionChanged;

            // The property now refers to a new collection instance, so the view must be told to
            // rebind.
            RaisePropertyChanged(nameof(Notifications));
        }

        private void CloseNotificationsCenter(string automationId)
        {
            _eventAggregator.GetEvent<ClosePrimaryModalEvent>().Publish();
            // Publishes the close request and then tears down the list and subscriptions.
            // automationId is not used.
            Cleanup();
        }

        private void UpdateGroupItems()
        {
            // Sorting by Date descending before grouping puts the oldest item of each group last,
            // so that item gets the flag wherever it sits in the collection. For example, items
            // from today at 9, 11 and 14 o'clock are ordered 14, 11, 9, and the 9 o'clock item is
            // flagged.
            var groups = Notifications
                .OrderByDescending(notification => notification.Date)
                .GroupBy(notification => notification.NotificationGroup)
                .Select(group => group.ToList())
                .ToList();

            foreach (var group in groups)
            {
                for (var i = 0; i < group.Count; i++)
                    group[i].IsLastItemInGroup = (i == group.Count - 1);
            }
            RaisePropertyChanged(nameof(NotificationsAvailable));
        }

        private void OnNotificationsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateGroupItems();
        }

        /// <summary>
        /// Accepts types in the inclusive enum range from ExploitBlocked to WebsiteBlocked, plus
        /// PupBlockLimitExceeded, so it depends on the numeric order of the enum. A null
        /// notification gives null comparisons, which evaluate to false, so it is rejected.
        /// </summary>
        private bool FilterNotifications(IRawNotification notification)
        {
            return notification?.NotificationType >= NotificationType.ExploitBlocked &&
                   notification?.NotificationType <= NotificationType.WebsiteBlocked ||
                   notification?.NotificationType == NotificationType.PupBlockLimitExceeded;
        }

        private void SubscribeToNotifications()
        {
            // Added changes are turned into item view models, while Read and Removed changes are
            // reduced to the notification ID. The two bulk subscriptions take no filter.
            _subscriptions = new List<IDisposable>
            {
                _notificationsManager.SubscribeOnUiThread<NotificationsItemViewModel>(ItemChangeType.Added, OnItemAdded, CreateNotificationsItem, FilterNotifications),
                _notificationsManager.SubscribeOnUiThread(ItemChangeType.Read, OnItemRead, (rawNotification) => rawNotification.ID, FilterNotifications),
                _notificationsManager.SubscribeOnUiThread(ItemChangeType.Removed, OnItemRemoved, (rawNotification) => rawNotification.ID, FilterNotifications),
                _notificationsManager.SubscribeOnUiThread(BulkChangeType.MarkedAsReadAll, OnItemsRead),
                _notificationsManager.SubscribeOnUiThread(BulkChangeType.DeletedAll, OnItemsRemoved),
            };
        }

        private void UnsubscribeFromNotifications()
        {
            _subscriptions.ForEach(sub => { sub.Dispose(); });
            _subscriptions.Clear();
        }

        private void Cleanup()
        {
            // The handler is detached before clearing so that emptying the list does not recompute
            // groups.
            Notifications.CollectionChanged -= OnNotificationsCollectionChanged;
            Notifications.Clear();
            UnsubscribeFromNotifications();
            _eventAggregator.GetEvent<NotificationsCenterClosedEvent>().Publish();
        }

        private NotificationsItemViewModel CreateNotificationsItem(IRawNotification rawNotification)
        {
            // Chosen by runtime type in arm order. Any type that does not match gets a null
            // action, so marking it only updates read state.
            Action navigationAction = rawNotification switch
            {
                ExploitBlockedNotification _ => () => ShowDetectionHistoryTab(Enums.Enums.DetectionHistoryTab.History, (uint)TamperProtectionAreaMask.ScanHistory),
                WebsiteBlockedNotification _ => () => ShowDetectionHistoryTab(Enums.Enums.DetectionHistoryTab.AllowList, 8u),
                ArwThreatNotification _ => () => ShowDetectionHistoryTab(Enums.Enums.DetectionHistoryTab.QuarantinedItems, (uint)TamperProtectionAreaMask.Quarantine),
                QuarantineItemAddedNotification _ => () => ShowDetectionHistoryTab(Enums.Enums.DetectionHistoryTab.QuarantinedItems, (uint)TamperProtectionAreaMask.Quarantine),
                RtpThreatNotification _ => () => ShowDetectionHistoryTab(Enums.Enums.DetectionHistoryTab.QuarantinedItems, (uint)TamperProtectionAreaMask.Quarantine),
                MwacActionPromptedNotification _ => () => ShowDetectionHistoryTab(Enums.Enums.DetectionHistoryTab.AllowList, 8u),
                RtpActionPromptedNotification _ => () => ShowDetectionHistoryTab(Enums.Enums.DetectionHistoryTab.AllowList, 8u),
                _ => null
            };
            
            return new NotificationsItemViewModel(rawNotification, _notificationsManager, _eventAggregator, navigationAction);
        }

        private void ShowDetectionHistoryTab(Enums.Enums.DetectionHistoryTab tab, uint mask)
        {
            // The detection history modal opens only when TamperProtectionLock returns false.
            // Otherwise nothing is published from here.
            if (!TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, mask))
            {
                _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(Enums.Enums.PrimaryModalType.DetectionHistory, new NavigationParameters { { "tab", tab } });
            }
        }

        /// <summary>
        /// Prism removes a view with KeepAlive false from its region on navigation away, so each
        /// visit gets a fresh instance.
        /// </summary>
        public bool KeepAlive => false;

        /// <summary>
        /// Returning true lets Prism reuse an existing instance that is still in the region for any
        /// navigation request.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Navigating away tears down the subscriptions and list the same way the close command
            // does.
            _amplitudeService.AddEvent("Close NotificationCenter");
            Cleanup();
        }
    }
}
