/*
 * Lists quarantined items from the clean service and lets the user tick rows, then restore or
 * delete them after a confirmation dialog. The constructor subscribes to the service's added,
 * removed and restore-complete events and loads the current items. After that, the list is kept in
 * step by those events rather than edited directly by the restore and delete paths. Selection is
 * tracked two ways: by each row's IsSelected flag and by a running counter, and together they
 * drive the tri-state CheckAll box and the enabled state of both commands. A restore sets
 * IsRestoring, counts each removal event as progress, and ends when the complete event arrives,
 * which clears the selection and reports any error in a dialog.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Draberia.Protection.Interop;
using PelvaZo.Core.Interfaces;
using PelvaZo.Models;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace PelvaZo.ViewModels
{
    public class QuarantinedItemsViewModel : BindableBase, INavigationAware
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger _logger;
        private readonly ICleanService _cleanService;
        private readonly IOSFacilities _osFacilities;
        private readonly IDialogService _dialogService;
        private readonly IAmplitudeService _amplitudeService;

        /// <summary>
        /// Bound to the view and changed only by the constructor's load or inside _uiContext.Send
        /// callbacks.
        /// </summary>
        private ObservableCollection<QuarantinedItemModel> _quarantinedItems = new ObservableCollection<QuarantinedItemModel>();
        private DelegateCommand<object> _checkboxStateCommand;
        private DelegateCommand<string> _restoreCommand;
        private DelegateCommand<string> _deleteCommand;
        private DelegateCommand<string> _viewThreatsCommand;
        /// <summary>
        /// Three states: true when every row is ticked, false when none is, null when only some
        /// are.
        /// </summary>
        private bool? _checkAll = false;
        private bool _isRestoring;
        /// <summary>
        /// Captured when the instance is created, so it must be constructed on the UI thread for
        /// later Send calls to run there. Send blocks the caller until the delegate has finished.
        /// </summary>
        private readonly SynchronizationContext _uiContext = SynchronizationContext.Current;
        /// <summary>
        /// Restore progress is the number of removals counted while IsRestoring is true, measured
        /// against the number of ids sent to the service. The complete handler resets the total to
        /// 0.
        /// </summary>
        private int _itemsRestored;
        private int _totalItemsToRestore;
        private string _restoreProgressText;
        /// <summary>
        /// Running count of ticked rows, kept by OnCheckboxChecked and reset by CheckAll and
        /// RestoreByIdArray. It is not recomputed from the rows' flags.
        /// </summary>
        private int _quarantineItemsSelected;


        public QuarantinedItemsViewModel(IEventAggregator eventAggregator,
            ILoggerFactory loggerFactory,
            ICleanService cleanService,
            IOSFacilities osFacilities,
            IDialogService dialogService,
            IAmplitudeService amplitudeService)
        {
            _logger = loggerFactory.CreateLogger<QuarantinedItemsViewModel>();
            _eventAggregator = eventAggregator;
            _cleanService = cleanService;
            _osFacilities = osFacilities;
            _dialogService = dialogService;
            _amplitudeService = amplitudeService;

            // After the initial load, rows leave the list only through QuarantineItemRemoved, and
            // a restore ends only through RestoreQuarantineItemsComplete.
            _cleanService.QuarantineItemAdded += OnQuarantineItemAdded;
            _cleanService.QuarantineItemRemoved += OnQuarantineItemRemoved;
            _cleanService.RestoreQuarantineItemsComplete += OnRestoreQuarantineItemsComplete;

            LoadQuarantineItems();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Records an analytics event each time the view is shown. OnNavigatedFrom records the
            // matching close event.
            _amplitudeService.AddEvent("Show QuarantinedItems");
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this instance, so the list and its event
            // subscriptions persist across navigations.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _amplitudeService.AddEvent("Close QuarantinedItems");
        }

        #region Commands
        /// <summary>
        /// The parameter must be the new checked state boxed as a bool, because OnCheckboxChecked
        /// casts it directly.
        /// </summary>
        public DelegateCommand<object> CheckboxStateCommand =>
            _checkboxStateCommand ?? (_checkboxStateCommand = new DelegateCommand<object>(OnCheckboxChecked));

        /// <summary>
        /// CanExecuteAction is computed and raises no PropertyChanged, so ObservesCanExecute alone
        /// does not refresh these buttons. RaiseCanExecuteChanged is called after each selection
        /// change instead.
        /// </summary>
        public DelegateCommand<string> RestoreCommand =>
            _restoreCommand ?? (_restoreCommand = new DelegateCommand<string>(OnRestoreCommand).ObservesCanExecute(() => CanExecuteAction));

        public DelegateCommand<string> DeleteCommand =>
            _deleteCommand ?? (_deleteCommand = new DelegateCommand<string>(OnDeleteCommand).ObservesCanExecute(() => CanExecuteAction));

        public DelegateCommand<string> ViewThreatsCommand =>
            _viewThreatsCommand ?? (_viewThreatsCommand = new DelegateCommand<string>(ExecuteViewThreatsCommand));

        #endregion

        #region Properties
        public ObservableCollection<QuarantinedItemModel> QuarantinedItems
        {
            get => _quarantinedItems;
            set => SetProperty(ref _quarantinedItems, value);
        }

        public bool? CheckAll
        {
            get => _checkAll;
            set
            {
                // Null, set when only some rows are ticked, leaves the rows alone. With no rows,
                // nothing is changed and the counter keeps its value.
                if (value != null && _quarantinedItems.Count > 0)
                {
                    // Send waits for every row flag to change before the counter below is set.
                    _uiContext.Send(x =>
                    {
                        foreach (var item in _quarantinedItems)
                        {
                            item.IsSelected = value.Value;
                        }
                    }, null);

                    // With 5 rows, true sets the counter to 5 and false sets it to 0, which keeps
                    // OnCheckboxChecked's arithmetic consistent.
                    _quarantineItemsSelected = value == true ? _quarantinedItems.Count : 0;
                }
                SetProperty(ref _checkAll, value);
                _restoreCommand?.RaiseCanExecuteChanged();
                _deleteCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// True when at least one row is ticked. It reads the rows' flags, not the counter.
        /// </summary>
        public bool CanExecuteAction => _quarantinedItems.Any(x => x.IsSelected);

        public bool IsRestoring
        {
            get => _isRestoring;
            set => SetProperty(ref _isRestoring, value);
        }

        public string RestoreProgressText
        {
            get => _restoreProgressText;
            private set => SetProperty(ref _restoreProgressText, value);
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Send runs the modal dialog on the captured context and waits, so a confirmed restore is
        /// started before this method returns. Any answer other than Yes does nothing.
        /// </summary>
        private void OnRestoreCommand(string automationId)
        {
            var buttonParams = new DialogParameters
            {
                {"header", TranslationService.GetValue("RestoreConfirmationTitle")},
                {"body", TranslationService.GetValue("RestoreConfirmationDesc")},
                {"buttonTextPrimary", TranslationService.GetValue("Yes")},
                {"buttonResultPrimary", ButtonResult.Yes},
                {"buttonTextSecondary", TranslationService.GetValue("No")},
                {"buttonResultSecondary", ButtonResult.No},
                {"title", TranslationService.GetValue("RestoreConfirmationTitle")},
                {"height", 200},
                {"width", 460},
                {"showSecondaryButton", true},
                {"automationID", "dialogRestoreQuarantinedItemsConfirmation"}
            };

            _uiContext.Send(x => _dialogService.ShowDialog("SimpleDialog", buttonParams, r =>
            {
                if (r.Result == ButtonResult.Yes)
                {
                    // Selected ids are read at the moment the user confirms, in list order.
                    RestoreByIdArray(GetSelectedItemsIds());
                }
            }), null);
        }

        private void OnDeleteCommand(string automationId)
        {
            var buttonParams = new DialogParameters
            {
                {"header", TranslationService.GetValue("DeleteConfirmationTitle")},
                {"body", TranslationService.GetValue("DeleteConfirmationDesc")},
                {"buttonTextPrimary", TranslationService.GetValue("Yes")},
                {"buttonResultPrimary", ButtonResult.Yes},
                {"buttonTextSecondary", TranslationService.GetValue("No")},
                {"buttonResultSecondary", ButtonResult.No},
                {"title", TranslationService.GetValue("DeleteConfirmationTitle")},
                {"height", 200},
                {"width", 460},
                {"showSecondaryButton", true},
                {"automationID", "dialogDeleteQuarantinedItemsConfirmation"}
            };

            _uiContext.Send(x => _dialogService.ShowDialog("SimpleDialog", buttonParams, r =>
            {
                if (r.Result == ButtonResult.Yes)
                {
                    DeleteByIdArray(GetSelectedItemsIds());
                    // Unticks any rows still listed and resets the selected counter to 0.
                    CheckAll = false;
                    _restoreCommand?.RaiseCanExecuteChanged();
                    _deleteCommand?.RaiseCanExecuteChanged();
                }
            }), null);
        }

        /// <summary>
        /// Starts a restore whose progress and end arrive later through the removed and complete
        /// event handlers.
        /// </summary>
        private void RestoreByIdArray(string[] ids)
        {
            _itemsRestored = 0;
            // The total is the number of ids. For example, with 3 of 5 rows ticked the text starts
            // as 0 of 3.
            _totalItemsToRestore = ids.Length;
            RestoreProgressText = GetRestoreProgressString();
            // Set before the start call so that removal events raised during the restore are
            // counted.
            IsRestoring = true;

            // If the start fails, no complete event follows, so IsRestoring is set back here.
            if (!_cleanService.StartRestoreQuarantineItems(_ClientType.CLIENTTYPE_GUI, "PelvaZo", ids))
            {
                IsRestoring = false;
                var buttonParams = new DialogParameters
                {
                    {"header", TranslationService.GetValue("Error")},
                    {"body", TranslationService.GetValue("UnableToRestoreCheckLogs")},
                    {"buttonTextPrimary", TranslationService.GetValue("Ok")},
                    {"buttonResultPrimary", ButtonResult.OK},
                    {"title", TranslationService.GetValue("RestoreQuarantinedItemsError")},
                    {"height", 200},
                    {"width", 460},
                    {"showSecondaryButton", false},
                    {"automationID", "dialogRestoreQuarantinedItemsError"}
                };

                _uiContext.Send(x => _dialogService.ShowDialog("SimpleDialog", buttonParams, r =>
                { }), null);
            }

            // Reset in both outcomes. On success, the complete handler later clears the row flags
            // through CheckAll.
            _quarantineItemsSelected = 0;
        }

        private void DeleteByIdArray(string[] ids)
        {
            // The outputs and return value are discarded. The visible list changes only when the
            // service raises QuarantineItemRemoved, and because IsRestoring is false, those
            // removals are not counted as progress.
            _cleanService.DeleteQuarantineItems(_ClientType.CLIENTTYPE_GUI, "PelvaZo", ids, out _, out _);
        }

        /// <summary>
        /// Example with 4 rows and none ticked: ticking one makes the counter 1, so CheckAll
        /// becomes null. Ticking all four makes it 4, so CheckAll becomes true. Unticking back to 0
        /// sets it to false. In each case the rows' flags already match the new state.
        /// </summary>
        private void OnCheckboxChecked(object state)
        {
            if ((bool)state)
            {
                _quarantineItemsSelected++;
            }
            else
            {
                _quarantineItemsSelected--;
            }

            // The _checkAll comparisons skip re-setting a state that is already current, which
            // would otherwise rerun the row loop and notifications.
            if (_quarantineItemsSelected != 0 && _quarantineItemsSelected != _quarantinedItems.Count &&
                _checkAll != null)
            {
                CheckAll = null;
            }
            else if (_quarantineItemsSelected == 0 && _checkAll != false)
            {
                CheckAll = false;
            }
            else if (_quarantineItemsSelected == _quarantinedItems.Count && _checkAll != true)
            {
                CheckAll = true;
            }

            _restoreCommand?.RaiseCanExecuteChanged();
            _deleteCommand?.RaiseCanExecuteChanged();
        }

        private void LoadQuarantineItems()
        {
            // Called only from the constructor, so it runs directly rather than through the UI
            // context.
            _quarantinedItems.Clear();

            foreach (var itemId in _cleanService.GetQuarantineItems())
            {
                var quarantineData = _cleanService.GetQuarantineData(itemId, out bool success);
                // Items whose data cannot be read are logged and left out of the list.
                if (!success)
                {
                    _logger.LogWarning($"CleanService could not return quarantine data for ID: {itemId}");
                    continue;
                }

                var quarantineItem = new QuarantinedItemModel(itemId, quarantineData.ThreatName,
                    quarantineData.CleanTime, quarantineData.ObjectType, quarantineData.ObjectPath);
                AddQuarantineItemBasedOnDate(quarantineItem);
            }
        }

        private void OnQuarantineItemAdded(QuarantineItemAddedDetails details)
        {
            // The collection is bound to the view, so the new row is added on the captured UI
            // context.
            _uiContext.Send(x =>
            {
                var quarantineItem = new QuarantinedItemModel(details.QuarantineItemId, details.ThreatName,
                    details.CleanTime, details.ObjectType, details.ObjectPath);
                AddQuarantineItemBasedOnDate(quarantineItem);
            }, null);
        }

        /// <summary>
        /// Only the first row's date is compared. An item newer than it goes to index 0; anything
        /// else, including an equal date or an empty list, is appended. An item older than the
        /// first row but newer than the last still goes to the end.
        /// </summary>
        private void AddQuarantineItemBasedOnDate(QuarantinedItemModel quarantinedItem)
        {
            //Ultimately, the most recent QI will be added on top
            if (_quarantinedItems.Count > 0 && quarantinedItem.Date > _quarantinedItems.First().Date)
            {
                _quarantinedItems.Insert(0, quarantinedItem);
            }
            else
            {
                _quarantinedItems.Add(quarantinedItem);
            }
        }

        private void OnQuarantineItemRemoved(QuarantineItemRemovedDetails details)
        {
            _uiContext.Send(x =>
            {
                // Matched by id. An id not in the list is ignored, but during a restore it still
                // counts toward progress.
                var itemToRemove =
                    _quarantinedItems.FirstOrDefault(item => item.Id == details.QuarantineItemId);
                if (itemToRemove != null)
                    _quarantinedItems.Remove(itemToRemove);

                if (IsRestoring)
                {
                    // With 3 ids sent, the second removal makes the text show 2 of 3.
                    _itemsRestored++;
                    RestoreProgressText = GetRestoreProgressString();
                }
            }, null);
        }

        /// <summary>
        /// Ends a restore started by RestoreByIdArray: clears the busy state and the selection,
        /// then shows a dialog if the error code is not OK.
        /// </summary>
        private void OnRestoreQuarantineItemsComplete(RestoreQuarantineItemsCompleteDetails details)
        {
            IsRestoring = false;
            // Unticks every remaining row and zeroes the selected counter.
            CheckAll = false;
            _totalItemsToRestore = 0;
            _restoreCommand?.RaiseCanExecuteChanged();
            _deleteCommand?.RaiseCanExecuteChanged();

            // This code gets its own message. Any other non-OK code falls through to the generic
            // error below.
            if (details.ErrorCode == _CCErrorCode.ERR_NEEDS_DELETE_ON_REBOOT)
            {
                var buttonParams = new DialogParameters
                        {
                            {"header", TranslationService.GetValue("ASelectedItemIsMarkedForDOR")},
                            {"body", TranslationService.GetValue("RestoreCannotBePerformedUntilReboot")},
                            {"buttonTextPrimary", TranslationService.GetValue("Ok")},
                            {"buttonResultPrimary", ButtonResult.OK},
                            {"title", TranslationService.GetValue("ASelectedItemIsMarkedForDOR")},
                            {"height", 220},
                            {"width", 460},
                            {"showSecondaryButton", false},
                            {"automationID", "dialogSelectedItemMarkedForDorError"}
                        };

                _uiContext.Send(x => _dialogService.ShowDialog("SimpleDialog", buttonParams, r =>
                { }), null);
            }
            else if (details.ErrorCode != _CCErrorCode.CCERR_OK)
            {
                string body = "";
                // A Windows error code of 0 gives the plain message. Otherwise the OS text for
                // that code is placed into the translated format string.
                if (details.WinErrorCode == 0)
                    body = TranslationService.GetValue("UnableToRestoreQuarantinedItems");
                else
                {
                    var errorDesc = _osFacilities.GetSystemMessage(details.WinErrorCode);
                    body = string.Format(TranslationService.GetValue("UnableToRestoreQuarantinedItemsArg"),
                        errorDesc);
                }
                var buttonParams = new DialogParameters
                {
                    {"header", TranslationService.GetValue("Error")},
                    {"body", body},
                    {"buttonTextPrimary", TranslationService.GetValue("Ok")},
                    {"buttonResultPrimary", ButtonResult.OK},
                    {"title", TranslationService.GetValue("RestoreQuarantinedItemsError")},
                    {"height", 220},
                    {"width", 460},
                    {"showSecondaryButton", false},
                    {"automationID", "dialogUnableToRestoreQuarantinedItemsError"}
                };

                _uiContext.Send(x => _dialogService.ShowDialog("SimpleDialog", buttonParams, r =>
                { }), null);
            }
        }

        private void ExecuteViewThreatsCommand(string threatName)
        {
            // new Uri throws UriFormatException if the built link is not a valid absolute URI.
            _osFacilities.OpenUrl(new Uri(UrlUtils.GetThreatsBlogLink(threatName)));
        }
        #endregion

        #region Helpers
        private string GetRestoreProgressString()
        {
            // The translated template receives the restored count, then the total, for example 2
            // and 3.
            return string.Format(TranslationService.GetValue("NumOfThreatsRestored"), _itemsRestored,
                _totalItemsToRestore);
        }

        private string[] GetSelectedItemsIds()
        {
            // Ids of ticked rows in list order, or an empty array when none are ticked.
            return _quarantinedItems.Where(item => item.IsSelected).Select(item => item.Id).ToArray();
        }
        #endregion
    }
}
