/*
 * Backs a dashboard card with two commands, each guarded by tamper protection. One opens the
 * detection history panel as a primary modal, and the other sends main content to the detections
 * settings page. Each command first calls TamperProtectionUtils.TamperProtectionLock with the
 * policies service, the dialog service and one area mask. It publishes its event only when that
 * call returns false. The navigation hooks are empty.
 */
using PelvaZo.Core.Events;
using PelvaZo.Events;
using PelvaZo.Extensions;
using Prism.Mvvm;
using PelvaZo.Services.Interfaces;
using PelvaZo.UICommon;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using PelvaZo.Core.Enums;
using static PelvaZo.Core.Policies.PolicyEnums.Tamper;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels
{
    public class DetectionHistoryCardViewModel : BindableBase, INavigationAware
    {
        readonly IEventAggregator _eventAggregator;
        readonly IPoliciesService _policiesService;
        readonly IDialogService _dialogService;        
        DelegateCommand<string> _detectionHistoryCommand = null;
        DelegateCommand<string> _scanAndDetectionsCommand = null;

        public DetectionHistoryCardViewModel(IEventAggregator eventAggregator, IPoliciesService policiesService, IDialogService dialogService)
        {
            _eventAggregator = eventAggregator;
            _policiesService = policiesService;
            _dialogService = dialogService;
        }

        #region INavigationAware
        public void OnNavigatedTo(NavigationContext navigationContext) { }
        public bool IsNavigationTarget(NavigationContext navigationContext) { return true; }
        public void OnNavigatedFrom(NavigationContext navigationContext) { }
        #endregion
        public DelegateCommand<string> DetectionHistoryCommand
        {
            // Created on first read and reused after that.
            get { return _detectionHistoryCommand = _detectionHistoryCommand ?? new DelegateCommand<string>(ShowDetectionHistory); }
        }

        public DelegateCommand<string> ScanAndDetectionsCommand
        {
            get { return _scanAndDetectionsCommand = _scanAndDetectionsCommand ?? new DelegateCommand<string>(ShowScanAndDetections); }
        }

        void ShowDetectionHistory(string automationID)
        {
            // A true result means the Quarantine area is locked, and then nothing is published.
            if (!TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)TamperProtectionAreaMask.Quarantine))
            {
                _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.DetectionHistoryPanel);
            }
        }

        void ShowScanAndDetections(string automationID)
        {
            // The ScanHistory mask guards this command, so it can be locked while the
            // Quarantine-guarded one is not.
            if (!TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)TamperProtectionAreaMask.ScanHistory))
            {
                // Navigation goes through an event with the Detections settings page, not through
                // a region call in this class.
                _eventAggregator.GetEvent<MainContentRegionNavigationRequested>().Publish(Core.Events.IMainContentRegionNavigationParams.Settings(SettingsPage.Detections));
            }
        }
    }
}
