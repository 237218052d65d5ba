/*
 * Builds a check-box tree of tamper-protection areas from the policies service's current
 * protected-area bitmask, and writes the chosen areas back as a new bitmask. Each time the view is
 * navigated to, CreateTreeModel rebuilds the tree and the view model subscribes to the
 * password-set event; navigating away unsubscribes it. The Next command either applies the
 * selection at once or opens a password modal, whose event later runs the same
 * ActivateTamperProtection path. Applying walks the tree, ORs the masks of the chosen nodes,
 * stores the result on the service and closes the primary modal.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;
using Prism.Regions;
using Prism.Events;
using Prism.Commands;
using PelvaZo.Extensions;
using PelvaZo.Interfaces;
using PelvaZo.Models;
using PelvaZo.Events;
using PelvaZo.Enums;
using PelvaZo.Services.Interfaces;
using PelvaZo.UICommon;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels
{
    public class TamperProtectionViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IPoliciesService _policiesService;
        private DelegateCommand _closeCommand;
        private DelegateCommand _nextCommand;

        /// <summary>
        /// Root of the area tree. Its children are exposed as TreeModel and its check state as
        /// BlockAll. It stays null until the first navigation in.
        /// </summary>
        private TamperProtectionModel _tamperConfigTree;

        public TamperProtectionViewModel(IEventAggregator eventAggregator, IPoliciesService policiesService)
        {
            _eventAggregator = eventAggregator;
            _policiesService = policiesService;
        }

        public bool? BlockAll
        {
            // Returns false before CreateTreeModel has run, so bindings that are evaluated early
            // get an unchecked value instead of a null reference.
            get => _tamperConfigTree == null ? false : _tamperConfigTree.IsChecked;
            set => _tamperConfigTree.IsChecked = value;
        }
        
        public DelegateCommand  CloseCommand => _closeCommand ?? (_closeCommand = new DelegateCommand(ExecuteCloseCommand));
        public DelegateCommand NextCommand => _nextCommand ?? (_nextCommand = new DelegateCommand(ExecuteNextCommand));
        public ObservableCollection<TamperProtectionModel> TreeModel { get; set; }
        
        /// <summary>
        /// False makes Prism remove this view from its region once it is deactivated, so each visit
        /// starts with a fresh instance and a fresh tree.
        /// </summary>
        public bool KeepAlive => false;
        
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            CreateTreeModel();
            // Paired with the Unsubscribe in OnNavigatedFrom, so the subscription lasts only while
            // this view is shown.
            _eventAggregator.GetEvent<TamperProtectionPasswordSetEvent>().Subscribe(ActivateTamperProtection);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _eventAggregator.GetEvent<TamperProtectionPasswordSetEvent>().Unsubscribe(ActivateTamperProtection);
        }
        
        private void CreateTreeModel()
        {
            // The bitmask is read once here, and every node is given that same value.
            var protectedAreas = _policiesService.ProtectedAreas;
            var registry = new TamperProtectionModel((uint)TamperProtectionMask.Registry, protectedAreas, new ObservableCollection<TamperProtectionModel>()
            {
                new TamperProtectionModel((uint)TamperProtectionMask.Registry_HKLM, protectedAreas),
                new TamperProtectionModel((uint)TamperProtectionMask.Registry_HKCR, protectedAreas)
            });
            
            var process = new TamperProtectionModel((uint)TamperProtectionMask.Process, protectedAreas, new ObservableCollection<TamperProtectionModel>()
            {
                new TamperProtectionModel((uint)TamperProtectionMask.Process_Defensive, protectedAreas),
                new TamperProtectionModel((uint)TamperProtectionMask.Process_Offensive, protectedAreas),
                new TamperProtectionModel((uint)TamperProtectionMask.Process_Cli, protectedAreas)
            });
            
            var files = new TamperProtectionModel((uint)TamperProtectionMask.Files, protectedAreas, new ObservableCollection<TamperProtectionModel>()
            {
                new TamperProtectionModel((uint)TamperProtectionMask.Files_Plugins, protectedAreas),
                new TamperProtectionModel((uint)TamperProtectionMask.Files_FolderContent, protectedAreas),
                new TamperProtectionModel((uint)TamperProtectionMask.Files_Folder, protectedAreas),
                new TamperProtectionModel((uint)TamperProtectionMask.Files_MasterBootRecord, protectedAreas),
                new TamperProtectionModel((uint)TamperProtectionMask.Files_BootSector, protectedAreas),
            });
            
            // The root uses the AllEnabled mask. Its five children are the Service and
            // UpdateProtection leaves plus the three groups built above.
            _tamperConfigTree = new TamperProtectionModel((uint)TamperProtectionMask.AllEnabled, protectedAreas, new ObservableCollection<TamperProtectionModel>()
            {
                new TamperProtectionModel((uint)TamperProtectionMask.Service, protectedAreas),
                registry,
                process,
                files,
                new TamperProtectionModel((uint)TamperProtectionMask.UpdateProtection, protectedAreas)
            });

            TreeModel = _tamperConfigTree.Children;
            RaisePropertyChanged(nameof(TreeModel));
            RaisePropertyChanged(nameof(BlockAll));
            // Raises BlockAll again whenever the root reports a change, so the select-all box
            // follows edits made lower in the tree.
            _tamperConfigTree.RootChanged += () => RaisePropertyChanged(nameof(BlockAll));
        }
        
        private void ExecuteCloseCommand()
        {
            _eventAggregator.GetEvent<ClosePrimaryModalEvent>().Publish();
        }
        
        private void ExecuteNextCommand()
        {
            // When TimeLock returns false, the selection is applied at once. Otherwise the
            // password modal opens, and the selection is applied later through the
            // TamperProtectionPasswordSetEvent subscription.
            if (!TamperProtectionUtils.TimeLock())
            {
                ActivateTamperProtection();
                return;
            }
            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(SecondaryModalType.TamperProtectionSetPassword);
        }

        /// <summary>
        /// Returns the OR of the masks of fully checked nodes. A checked node adds its own mask
        /// without visiting its children, an unchecked node adds 0, and a null (partly checked)
        /// node recurses into its children. Example: root null, Registry true, Process null with
        /// only Process_Cli true, and everything else false gives Registry | Process_Cli.
        /// </summary>
        private uint CalculateProtectedAreas(TamperProtectionModel model)
        {
            uint selectedAreas = 0;
            
            if (model.IsChecked == null)
            {
                foreach (var child in model.Children)
                {
                    selectedAreas |= CalculateProtectedAreas(child);
                }
            }
            else if (model.IsChecked == true)
            {
                selectedAreas |= model.Mask;
            }
          
            return selectedAreas;
        }

        private void ActivateTamperProtection()
        {
            // Because the walk starts at the root, a fully checked tree yields only the AllEnabled
            // mask.
            var selectedAreas = CalculateProtectedAreas(_tamperConfigTree);
            _policiesService.ProtectedAreas = selectedAreas;
            _eventAggregator.GetEvent<ClosePrimaryModalEvent>().Publish();
        }
    }
}
