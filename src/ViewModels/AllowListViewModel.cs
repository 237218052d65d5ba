/*
 * Shows one combined list of exclusions drawn from five sources: the MWAC, RTP, AE and ARW
 * services and the scanner controller. Entries with an equal Location share a row. The first one
 * inserted is the row item, and its Children hold it plus every later match. OnNavigatedTo
 * rebuilds the list from each source's GetExclusionList and then subscribes to their change
 * events, which OnNavigatedFrom detaches again. The commands only open modals or dialogs and ask
 * the sources to remove or clear, so the rows change only inside the event handlers, through the
 * captured synchronization context.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using PelvaZo.Core.Enums;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Models;
using PelvaZo.Services.Interfaces;
using Draberia.Protection.Interop;
using PelvaZo.Services.Dto.Models;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// View model for the allow-list region; Prism calls the INavigationAware members as the region
    /// navigates to and away from its view.
    /// </summary>
    public class AllowListViewModel : BindableBase, INavigationAware
    {
        #region Private Members
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogService _dialogService;
        private readonly IMWACService _mwacService;
        private readonly IRTPService _rtpService;
        private readonly IAEService _aeService;
        private readonly IARWService _arwService;
        private readonly IScannerController _scannerController;
        private readonly IAmplitudeService _amplitudeService;

        /// <summary>
        /// Each command field stays null until its property getter first runs; after that, the same
        /// instance is returned on every later read.
        /// </summary>
        private DelegateCommand _closeAllowListCommand;
        private DelegateCommand<string> _addItemCommand;
        private DelegateCommand<string> _deleteAllCommand;
        private DelegateCommand<AllowListItem> _deleteItemCommand;
        private DelegateCommand<AllowListItem> _editItemCommand;

        /// <summary>
        /// Holds one row per distinct Location, and each row item also appears in its own Children.
        /// ClearExclusionsByControllerType and RemoveItemByID check that with Contains to tell
        /// whether the row item itself has been removed.
        /// </summary>
        private ObservableCollection<AllowListItem> _allowList = new ObservableCollection<AllowListItem>();
        /// <summary>
        /// Captured when the instance is constructed. Every insert and removal in the list goes
        /// through Send on this context, so the change runs synchronously there before the handler
        /// returns.
        /// </summary>
        private readonly SynchronizationContext _uiContext = SynchronizationContext.Current;
        private bool _hideHeader;
        #endregion

        #region Constructor
        /// <summary>
        /// Only stores the dependencies; the list stays empty until OnNavigatedTo loads it.
        /// </summary>
        public AllowListViewModel(IEventAggregator eventAggregator, IDialogService dialogService, IMWACService mwacService, IRTPService rtpService, IAEService aeService, IARWService arwService, IScannerController scannerController, IAmplitudeService amplitudeService)
        {
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            _mwacService = mwacService;
            _rtpService = rtpService;
            _aeService = aeService;
            _arwService = arwService;
            _scannerController = scannerController;
            _amplitudeService = amplitudeService;
        }
        #endregion

        #region Navigation
        /// <summary>
        /// Called on each navigation to this view. Because the list is cleared and reloaded first,
        /// rows from an earlier visit do not linger.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _amplitudeService.AddEvent("Show AllowList");

            InitializeItemList();
            // HideHeader is true only when the parameter is present and its value is true; a
            // missing parameter leaves it false.
            HideHeader = navigationContext.Parameters.TryGetValue(DataParameters.HideHeader, out bool hideHeader) && hideHeader;

            _mwacService.ExclusionAdded += OnMWACExclusionAdded;
            _mwacService.ExclusionUpdated += OnMWACExclusionUpdated;
            _mwacService.ExclusionRemoved += OnMWACExclusionRemoved;
            _mwacService.ExclusionsCleared += OnMWACExclusionsCleared;

            _rtpService.ExclusionAdded += OnRTPExclusionAdded;
            _rtpService.ExclusionUpdated += OnRTPExclusionUpdated;
            _rtpService.ExclusionRemoved += OnRTPExclusionRemoved;
            _rtpService.ExclusionsCleared += OnRTPExclusionsCleared;

            // AE has no Updated event hooked up here; only its add, remove and clear events are
            // tracked.
            _aeService.ExclusionAdded += OnAEExclusionAdded;
            _aeService.ExclusionRemoved += OnAEExclusionRemoved;
            _aeService.ExclusionsCleared += OnAEExclusionsCleared;

            _arwService.ExclusionAdded += OnARWExclusionAdded;
            _arwService.ExclusionUpdated += OnARWExclusionUpdated;
            _arwService.ExclusionRemoved += OnARWExclusionRemoved;
            _arwService.ExclusionsCleared += OnARWExclusionsCleared;

            _scannerController.ScanExclusionAdded += OnScanExclusionAdded;
            _scannerController.ScanExclusionUpdated += OnScanExclusionUpdated;
            _scannerController.ScanExclusionRemoved += OnScanExclusionRemoved;
            _scannerController.ScanExclusionsCleared += OnScanExclusionsCleared;

        }

        /// <summary>
        /// Returning true lets Prism reuse this instance for every navigation to the view instead
        /// of creating a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Detaches, one for one, every handler that OnNavigatedTo attached. If a subscription is
        /// added there without its matching removal here, a later navigation would attach it again,
        /// that handler would run twice per event, and additions would appear as duplicate
        /// children.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _amplitudeService.AddEvent("Close AllowList");

            _mwacService.ExclusionAdded -= OnMWACExclusionAdded;
            _mwacService.ExclusionUpdated -= OnMWACExclusionUpdated;
            _mwacService.ExclusionRemoved -= OnMWACExclusionRemoved;
            _mwacService.ExclusionsCleared -= OnMWACExclusionsCleared;

            _rtpService.ExclusionAdded -= OnRTPExclusionAdded;
            _rtpService.ExclusionUpdated -= OnRTPExclusionUpdated;
            _rtpService.ExclusionRemoved -= OnRTPExclusionRemoved;
            _rtpService.ExclusionsCleared -= OnRTPExclusionsCleared;

            _aeService.ExclusionAdded -= OnAEExclusionAdded;
            _aeService.ExclusionRemoved -= OnAEExclusionRemoved;
            _aeService.ExclusionsCleared -= OnAEExclusionsCleared;

            _arwService.ExclusionAdded -= OnARWExclusionAdded;
            _arwService.ExclusionUpdated -= OnARWExclusionUpdated;
            _arwService.ExclusionRemoved -= OnARWExclusionRemoved;
            _arwService.ExclusionsCleared -= OnARWExclusionsCleared;

            _scannerController.ScanExclusionAdded -= OnScanExclusionAdded;
            _scannerController.ScanExclusionUpdated -= OnScanExclusionUpdated;
            _scannerController.ScanExclusionRemoved -= OnScanExclusionRemoved;
            _scannerController.ScanExclusionsCleared -= OnScanExclusionsCleared;
        }
        #endregion

        #region Bindable Members
        public DelegateCommand CloseAllowListCommand
        {
            get
            {
                // The command publishes ClosePrimaryModalEvent with no payload and leaves closing
                // the modal to whoever subscribes to it.
                return _closeAllowListCommand ??
                    (_closeAllowListCommand = new DelegateCommand(() =>
                    {
                        _eventAggregator.GetEvent<ClosePrimaryModalEvent>()
                            .Publish();
                    }));
            }
        }

        public DelegateCommand<string> AddItemCommand
        {
            get
            {
                return _addItemCommand ??
                    (_addItemCommand = new DelegateCommand<string>(ExecuteAddItemCommand));
            }
        }

        public DelegateCommand<string> DeleteAllCommand
        {
            get
            {
                return _deleteAllCommand ??
                    (_deleteAllCommand = new DelegateCommand<string>(ExecuteDeleteAllCommand));
            }
        }

        public DelegateCommand<AllowListItem> DeleteItemCommand
        {
            get
            {
                return _deleteItemCommand ??
                    (_deleteItemCommand = new DelegateCommand<AllowListItem>(ExecuteDeleteItemCommand));
            }
        }

        public DelegateCommand<AllowListItem> EditItemCommand
        {
            get
            {
                return _editItemCommand ??
                    (_editItemCommand = new DelegateCommand<AllowListItem>(ExecuteEditItemCommand));
            }
        }

        public ObservableCollection<AllowListItem> AllowList
        {
            get { return _allowList; }
            // SetProperty raises PropertyChanged when the collection is replaced, but the handlers
            // in this class only edit the existing collection in place.
            set { SetProperty(ref _allowList, value); }
        }

        public bool HideHeader
        {
            get { return _hideHeader; }
            set { SetProperty(ref _hideHeader, value); }
        }

        #endregion

        #region Private Methods

        private void ExecuteAddItemCommand(string automationId)
        {
            // Opens the secondary modal where the user picks which kind of exclusion to add.
            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>()
                .Publish(SecondaryModalType.AllowList_SelectType);
        }

        /// <summary>
        /// Asks for confirmation in a SimpleDialog and, only when the answer is Yes, tells every
        /// source to clear its exclusions.
        /// </summary>
        private void ExecuteDeleteAllCommand(string automationId)
        {
            var p = new DialogParameters();
            p.Add("header", TranslationService.GetValue("DeleteAllExclusionsConfirmation"));
            p.Add("body", TranslationService.GetValue("DeleteAllExclusionsConfirmationBody"));
            p.Add("buttonTextPrimary", TranslationService.GetValue("Yes"));
            p.Add("buttonTextSecondary", TranslationService.GetValue("No"));
            p.Add("buttonResultPrimary", ButtonResult.Yes);
            p.Add("buttonResultSecondary", ButtonResult.No);
            p.Add("title", TranslationService.GetValue("DeleteAllExclusionsConfirmation"));
            p.Add("height", 210);
            p.Add("width", 460);
            p.Add("automationID", "dialogDeleteAllExclusionsConfirmation");
            _dialogService.ShowDialog("SimpleDialog", p, r =>
            {
                // The list is not changed here. Rows go away when each source raises its Cleared
                // event and the matching handler runs ClearExclusionsByControllerType.
                if (r.Result == ButtonResult.Yes)
                {
                    _mwacService.ClearExclusions();
                    _rtpService.ClearExclusions();
                    _aeService.ClearExclusions();
                    _arwService.ClearExclusions();
                    _scannerController.ClearScanExclusions();
                }
            });
        }

        /// <summary>
        /// Deletes a whole row: on Yes, every exclusion in the row's Children, the row item
        /// included, is sent to its own source for removal.
        /// </summary>
        private void ExecuteDeleteItemCommand(AllowListItem item)
        {
            var p = new DialogParameters();
            p.Add("header", TranslationService.GetValue("DeleteExclusionConfirmation"));
            p.Add("title", TranslationService.GetValue("DeleteExclusionConfirmation"));
            p.Add("body", TranslationService.GetValue("DeleteExclusionConfirmationBody"));
            p.Add("buttonTextPrimary", TranslationService.GetValue("Yes"));
            p.Add("buttonTextSecondary", TranslationService.GetValue("No"));
            p.Add("buttonResultPrimary", ButtonResult.Yes);
            p.Add("buttonResultSecondary", ButtonResult.No);
            p.Add("height", 210);
            p.Add("width", 460);
            p.Add("automationID", "dialogDeleteExclusionConfirmation");
            _dialogService.ShowDialog("SimpleDialog", p, r =>
            {
                if (r.Result == ButtonResult.Yes)
                {
                    // ToList iterates over a copy, so a removal handler that edits Children while
                    // the loop runs cannot break the enumeration.
                    foreach (var exclusion in item.Children.ToList())
                    {
                        RemoveExclusionFromController(exclusion);
                    }
                }
            });
        }

        /// <summary>
        /// Picks the edit modal from the row item's Type and passes the row item under the key
        /// "exclusion". Process shares the file/folder editor and Application uses the process
        /// editor. Unidentified, Cid and Md5 match no case, so nothing opens for them.
        /// </summary>
        private void ExecuteEditItemCommand(AllowListItem item)
        {
            switch (item.Type)
            {
                case CommonExclusionType.FileFolder:
                case CommonExclusionType.Process:
                    _eventAggregator.GetEvent<DisplaySecondaryModalEvent>()
                        .Publish(SecondaryModalType.AllowList_EditFileFolderExclusion, 
                            new NavigationParameters{ {"exclusion", item}});
                    break;
                case CommonExclusionType.Ip:
                case CommonExclusionType.Domain:
                    _eventAggregator.GetEvent<DisplaySecondaryModalEvent>()
                        .Publish( SecondaryModalType.AllowList_EditIpDomainExclusion,
                            new NavigationParameters{ {"exclusion", item}});
                    break;
                case CommonExclusionType.Application:
                    _eventAggregator.GetEvent<DisplaySecondaryModalEvent>()
                        .Publish(SecondaryModalType.AllowList_EditProcessExclusion,
                            new NavigationParameters{ {"exclusion", item}});
                    break;
                case CommonExclusionType.Exploit:
                    _eventAggregator.GetEvent<DisplaySecondaryModalEvent>()
                        .Publish(SecondaryModalType.AllowList_EditProtectionLayerException,
                            new NavigationParameters{ {"exclusion", item}});
                    break;
            }
        }

        #endregion

        #region Protected Methods

        #region Init

        /// <summary>
        /// The load order decides which source heads a shared row. An RTP and an ARW exclusion on
        /// the same path end up under the RTP item, because RTP loads first and the ARW item is
        /// then appended to its Children.
        /// </summary>
        private void InitializeItemList()
        {
            _allowList.Clear();
            LoadRTPExclusions();
            LoadMWACExclusions();
            LoadARWExclusions();
            LoadAEExclusions();
            LoadScanExclusions();
        }

        #endregion

        #region MWAC
        /// <summary>
        /// Feeds each existing exclusion through the same handler the Added event uses, so loading
        /// and live additions build rows the same way; every Load method below follows this
        /// pattern.
        /// </summary>
        private void LoadMWACExclusions()
        {
            foreach (var mwacExclusion in _mwacService.GetExclusionList())
            {
                OnMWACExclusionAdded(mwacExclusion);
            }
        }


        /// <summary>
        /// Url maps to Domain, Ip to Ip and Application to Application; any other type maps to
        /// Unidentified.
        /// </summary>
        private void OnMWACExclusionAdded(MWACExclusionDetails mwacExclusion)
        {
            var newItem = new AllowListItem
            {
                ID = mwacExclusion.ID,
                Location = mwacExclusion.Path,
                Type = (mwacExclusion.ExclusionType == _MwacExclusionType.MwacExclusionType_Url)
                    ? CommonExclusionType.Domain
                    : (mwacExclusion.ExclusionType == _MwacExclusionType.MwacExclusionType_Ip)
                    ? CommonExclusionType.Ip
                    : (mwacExclusion.ExclusionType == _MwacExclusionType.MwacExclusionType_Application) 
                    ? CommonExclusionType.Application
                    : CommonExclusionType.Unidentified,
                ControllerType = ProtectionControllerType.MWAC
            };
            AddExclusionToAllowListOrChild(newItem);
        }

        /// <summary>
        /// Looks up the exclusion by ID among the children of all rows and edits it in place. It
        /// stays in its current row even if the new path no longer equals the row's Location,
        /// because rows are grouped only at insert time.
        /// </summary>
        private void OnMWACExclusionUpdated(MWACExclusionDetails mwacExclusion)
        {
            var item = _allowList.SelectMany(row => row.Children).FirstOrDefault(child => child.ID == mwacExclusion.ID);
            item.Location = mwacExclusion.Path;
            // Only Ip and Url change the type, so an Application exclusion keeps the type it had.
            if (mwacExclusion.ExclusionType == _MwacExclusionType.MwacExclusionType_Ip)
            {
                item.Type = CommonExclusionType.Ip;
            }
            else if (mwacExclusion.ExclusionType == _MwacExclusionType.MwacExclusionType_Url)
            {
                item.Type = CommonExclusionType.Domain;
            }
        }

        private void OnMWACExclusionRemoved(MWACExclusionDetails mwacExclusion)
        {
            RemoveItemByID(mwacExclusion.ID);
        }

        /// <summary>
        /// Clears only MWAC children; entries from other sources at the same Location stay and may
        /// take over the row.
        /// </summary>
        private void OnMWACExclusionsCleared()
        {
            ClearExclusionsByControllerType(ProtectionControllerType.MWAC);
        }
        #endregion
        #region RTP
        private void LoadRTPExclusions()
        {
            foreach (var rtpExclusion in _rtpService.GetExclusionList())
            {
                OnRTPExclusionAdded(rtpExclusion);
            }
        }

        /// <summary>
        /// FilePath maps to FileFolder and Process to Process; anything else maps to Unidentified.
        /// </summary>
        private void OnRTPExclusionAdded(RTPExclusionDetails rtpExclusion)
        {
            var newItem = new AllowListItem
            {
                ID = rtpExclusion.ID,
                Location = rtpExclusion.Path,
                Type = (rtpExclusion.ExclusionType == _RtpExclusionType.RtpExclusionType_FilePath)
                    ? CommonExclusionType.FileFolder
                    : (rtpExclusion.ExclusionType == _RtpExclusionType.RtpExclusionType_Process)
                    ? CommonExclusionType.Process
                    : CommonExclusionType.Unidentified,
                ControllerType = ProtectionControllerType.RTP

            };
            AddExclusionToAllowListOrChild(newItem);
        }
        

        private void OnRTPExclusionUpdated(RTPExclusionDetails rtpExclusion)
        {
            // Only Location changes; the type and the row stay as they were.
            var item = _allowList.SelectMany(row => row.Children).FirstOrDefault(child => child.ID == rtpExclusion.ID);
            item.Location = rtpExclusion.Path;
        }

        private void OnRTPExclusionRemoved(RTPExclusionDetails rtpExclusion)
        {
            RemoveItemByID(rtpExclusion.ID);
        }

        private void OnRTPExclusionsCleared()
        {
            ClearExclusionsByControllerType(ProtectionControllerType.RTP);
        }
        #endregion

        #region AE
        private void LoadAEExclusions()
        {
            foreach (var aeExclusion in _aeService.GetExclusionList())
            {
                OnAEExclusionAdded(aeExclusion);
            }
        }


        /// <summary>
        /// Every AE exclusion is shown as Exploit, whatever its details say.
        /// </summary>
        private void OnAEExclusionAdded(AEExclusionDetails aeExclusion)
        {
            var newItem = new AllowListItem
            {
                ID = aeExclusion.ID,
                Location = aeExclusion.Path,
                Type = CommonExclusionType.Exploit,
                ControllerType = ProtectionControllerType.AE
            };
            AddExclusionToAllowListOrChild(newItem);
        }

        private void OnAEExclusionRemoved(AEExclusionDetails aeExclusion)
        {
            RemoveItemByID(aeExclusion.ID);
        }

        private void OnAEExclusionsCleared()
        {
            ClearExclusionsByControllerType(ProtectionControllerType.AE);
        }
        #endregion
        #region ARW
        private void LoadARWExclusions()
        {
            foreach (var arwExclusion in _arwService.GetExclusionList())
            {
                OnARWExclusionAdded(arwExclusion);
            }
        }

        /// <summary>
        /// ARW keeps its value in Data rather than Path. A Hash exclusion is shown as Process, a
        /// Path exclusion as FileFolder, and anything else as Unidentified.
        /// </summary>
        private void OnARWExclusionAdded(ARWExclusionDetails arwExclusion)
        {
            var newItem = new AllowListItem
            {
                ID = arwExclusion.ID,
                Location = arwExclusion.Data,
                Type = (arwExclusion.ExclusionType == _ArwExclusionType.ArwExclusionType_Hash)
                    ? CommonExclusionType.Process
                    :  (arwExclusion.ExclusionType == _ArwExclusionType.ArwExclusionType_Path)
                    ? CommonExclusionType.FileFolder
                    : CommonExclusionType.Unidentified,
                ControllerType = ProtectionControllerType.ARW
            };
            AddExclusionToAllowListOrChild(newItem);
        }

        private void OnARWExclusionUpdated(ARWExclusionDetails arwExclusion)
        {
            // Takes the new Location from Data, the same field the add handler reads.
            var item = _allowList.SelectMany(row => row.Children).FirstOrDefault(child => child.ID == arwExclusion.ID);
            item.Location = arwExclusion.Data;
        }

        private void OnARWExclusionRemoved(ARWExclusionDetails arwExclusion)
        {
            RemoveItemByID(arwExclusion.ID);
        }

        private void OnARWExclusionsCleared()
        {
            ClearExclusionsByControllerType(ProtectionControllerType.ARW);
        }
        #endregion
        #region Scanner
        private void LoadScanExclusions()
        {
            foreach (var scanExclusion in _scannerController.GetExclusionList())
            {
                OnScanExclusionAdded(scanExclusion);
            }
        }

        /// <summary>
        /// Unlike the other sources, an unmatched scan type falls back to FileFolder rather than
        /// Unidentified. ThreatName is shown as Process, and Cid and Md5 keep types of their own.
        /// </summary>
        private void OnScanExclusionAdded(ScanExclusionDetails scanExclusion)
        {
            var newItem = new AllowListItem
            {
                ID = scanExclusion.ID,
                Location = scanExclusion.Path,
                Type = (scanExclusion.ExclusionType == _ScanExclusionType.Exclusion_FilePath)
                    ? CommonExclusionType.FileFolder
                    : (scanExclusion.ExclusionType == _ScanExclusionType.Exclusion_ThreatName)
                    ? CommonExclusionType.Process
                    : (scanExclusion.ExclusionType == _ScanExclusionType.Exclusion_Cid)
                    ? CommonExclusionType.Cid
                    : (scanExclusion.ExclusionType == _ScanExclusionType.Exclusion_Md5)
                    ? CommonExclusionType.Md5
                    : CommonExclusionType.FileFolder,
                ControllerType = ProtectionControllerType.Scanner
            };
            AddExclusionToAllowListOrChild(newItem);
        }

        private void OnScanExclusionUpdated(ScanExclusionDetails scanExclusion)
        {
            var item = _allowList.SelectMany(row => row.Children).FirstOrDefault(child => child.ID == scanExclusion.ID);
            item.Location = scanExclusion.Path;
        }

        private void OnScanExclusionRemoved(ScanExclusionDetails scanExclusion)
        {
            RemoveItemByID(scanExclusion.ID);
        }

        private void OnScanExclusionsCleared()
        {
            ClearExclusionsByControllerType(ProtectionControllerType.Scanner);
        }
        #endregion

        /// <summary>
        /// Runs inside Send on the captured context and finds the first row with an equal Location.
        /// If one exists, the item joins that row's Children; otherwise it starts a new row.
        /// Example: RTP id "1" at C:\a makes row 1 with Children [1]; ARW id "2" with Data C:\a
        /// then gives row 1 Children [1, 2].
        /// </summary>
        private void AddExclusionToAllowListOrChild(AllowListItem itemToAdd)
        {
            _uiContext.Send(x => {
                var rootItem = _allowList.FirstOrDefault(d => d.Location == itemToAdd.Location);
                if (rootItem != null)
                {
                    rootItem.Children.Add(itemToAdd);
                }
                else
                {
                    // Putting the head in its own Children keeps the rule that Children lists
                    // every exclusion in the row. DeleteItemCommand relies on this to remove the
                    // head too, and the removal code uses it to spot a removed head.
                    itemToAdd.Children.Add(itemToAdd);
                    _allowList.Add(itemToAdd);
                }
            }, null);
        }

        /// <summary>
        /// Sends the removal to the source named by ControllerType and ignores any other controller
        /// type. The list itself is not changed here.
        /// </summary>
        private void RemoveExclusionFromController(AllowListItem item)
        {
            switch (item.ControllerType)
            {
                case ProtectionControllerType.RTP:
                    _rtpService.RemoveExclusion(item.ID);
                    break;
                case ProtectionControllerType.MWAC:
                    _mwacService.RemoveExclusion(item.ID);
                    break;
                case ProtectionControllerType.ARW:
                    _arwService.RemoveExclusion(item.ID);
                    break;
                case ProtectionControllerType.AE:
                    _aeService.RemoveExclusion(item.ID);
                    break;
                case ProtectionControllerType.Scanner:
                    _scannerController.RemoveScanExclusion(item.ID);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Removes every child of the given source from every row. Example: a row headed by RTP "1"
        /// with Children [1, 2 (ARW), 3 (Scanner)] loses 1 when RTP is cleared, so ARW "2" takes
        /// the row's index with Children [2, 3]. A row whose only child is Scanner "3" is dropped
        /// when Scanner is cleared.
        /// </summary>
        private void ClearExclusionsByControllerType(ProtectionControllerType type)
        {
            // Like the insert, the whole walk runs on the UI context, so the rows and their
            // children only change there even when the Cleared event arrives off the UI thread.
            _uiContext.Send(x => {
                // Both loops walk ToList copies because the rows and the Children collections are
                // edited inside them.
                foreach (var listItem in _allowList.ToList())
                {
                    foreach (var child in listItem.Children.ToList())
                    {
                        if (child.ControllerType == type)
                        {
                            // Each pass removes the first remaining child of the type rather than
                            // the current one. Since it runs once per matching child, all of them
                            // are gone after the inner loop.
                            var exclusion = listItem.Children.FirstOrDefault(x => x.ControllerType == type);
                            listItem.Children.Remove(exclusion);
                        }
                    }
                    if (listItem.Children.Count == 0)
                    {
                        _allowList.Remove(listItem);
                    }
                    // A removed head hands its row to the first exclusion left at its location.
                    else if (!listItem.Children.Contains(listItem))
                    {
                        // The new head is given the row's Children collection, which still holds
                        // the new head, so the head rule keeps holding. The row is replaced at its
                        // own index, so its position in the list does not change.
                        listItem.Children[0].Children = listItem.Children;
                        _allowList[_allowList.IndexOf(listItem)] = listItem.Children[0];
                    }
                }
            }, null);
        }
        /// <summary>
        /// Removes every child with this ID in every row, not only the first match. It then drops
        /// rows left empty and promotes a new head wherever the old one was removed. Example:
        /// removing "1" from row [1, 2] leaves [2], and item 2 replaces item 1 at the same index.
        /// </summary>
        private void RemoveItemByID(string id)
        {
            // Runs on the UI context for the same reason as ClearExclusionsByControllerType.
            _uiContext.Send(x => {
                foreach (var listItem in _allowList.ToList())
                {
                    foreach (var child in listItem.Children.ToList())
                    {
                        if (child.ID == id)
                        {
                            // Finds the child again by its ID in the live collection and removes
                            // that instance.
                            var exclusion = listItem.Children.FirstOrDefault(x => x.ID == child.ID);
                            listItem.Children.Remove(exclusion);
                        }
                    }
                    if (listItem.Children.Count == 0)
                    {
                        _allowList.Remove(listItem);
                    }
                    // When the head is removed but siblings remain, the first sibling takes over
                    // the row, so it shows and edits an exclusion that still exists.
                    else if (!listItem.Children.Contains(listItem))
                    {
                        listItem.Children[0].Children = listItem.Children;
                        _allowList[_allowList.IndexOf(listItem)] = listItem.Children[0];
                    }
                }
            }, null);
        }
        #endregion
    }
}
