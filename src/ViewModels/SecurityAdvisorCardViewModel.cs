/*
 * Backs a dashboard card that shows a score from the trusted-advisor score service, whether a
 * first scan has happened and the premium license state, and opens the Security Advisor modal on
 * the This PC tab when clicked. The constructor wires two event-aggregator subscriptions, kept as
 * disposable tokens, plus two plain .NET event handlers. UnsubscribeServicesCommand is the path
 * that tears all four down. Score updates may arrive on whatever thread raises ScoreUpdated, and
 * are marshalled onto the SynchronizationContext captured when the view model was built. Setting
 * Score also writes the value back to the score service as the last seen score.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Draberia.Protection.Interop;
using PelvaZo.Core.Interfaces;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Services;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;

namespace PelvaZo.ViewModels
{
    public class SecurityAdvisorCardViewModel : BindableBase
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILicenseService _licenseService;
        private readonly ISecurityAdvisorService _securityAdvisorService;
        private readonly ITrustedAdvisorScoreService _trustedAdvisorScoreService;
        private readonly IRegionManager _regionManager;
        private readonly IScannerController _scannerController;
        /// <summary>
        /// Tokens returned by the event-aggregator subscriptions; ExecuteUnsubscribeServices
        /// disposes them and empties the list.
        /// </summary>
        private readonly List<IDisposable> _disposables;

        private DelegateCommand<string> _cardClickedCommand;
        private DelegateCommand<string> _viewDetailsCommand;
        private DelegateCommand _updateScoreCommand;
        private DelegateCommand _unsubscribeServicesCommand;
        private int _score;
        private int _previousScore;
        /// <summary>
        /// Captured once, when the instance is constructed, so it belongs to the constructing
        /// thread; every score change is sent through it.
        /// </summary>
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        public SecurityAdvisorCardViewModel(IEventAggregator eventAggregator, ILicenseService licenseService, ISecurityAdvisorService securityAdvisorService, ITrustedAdvisorScoreService trustedAdvisorScoreService, IRegionManager regionManager, IPoliciesService policiesService,
            IScannerController scannerController, IOSFacilities osFacilities)
        {
            _eventAggregator = eventAggregator;
            _licenseService = licenseService;
            _securityAdvisorService = securityAdvisorService;
            _trustedAdvisorScoreService = trustedAdvisorScoreService;
            _regionManager = regionManager;
            _scannerController = scannerController;
            // HasFirstScan is computed on each read, so the scan-state subscription only needs to
            // raise the change notification for the binding to call GetLastScanTime again.
            _disposables = new List<IDisposable>()
            {
                _eventAggregator.GetEvent<MainWindowActivated>().Subscribe(OnMainWindowActivated),
                _eventAggregator.GetEvent<ScanStateOrPhaseChangedEvent>().Subscribe((_) => { RaisePropertyChanged(nameof(HasFirstScan)); })
            };

            _trustedAdvisorScoreService.ScoreUpdated += ExecuteUpdateScoreCommand;
            _licenseService.LicenseStatePremiumChanged += OnLicenseStatePremiumChanged;
            PoliciesService = policiesService;

            // Fixed for the life of the instance: animation is off when the OS reports safe mode.
            RunAnimation = !osFacilities.IsSafeMode();
        }

        #region Commands public implementation
        public DelegateCommand<string> CardClickedCommand => _cardClickedCommand ??= new DelegateCommand<string>(ExecuteCardClickedCommand);
        public DelegateCommand<string> ViewDetailsCommand => _viewDetailsCommand ??= new DelegateCommand<string>(ExecuteViewDetailsCommand);
        public DelegateCommand UnsubscribeServicesCommand => _unsubscribeServicesCommand ??= new DelegateCommand(ExecuteUnsubscribeServices);
        /// <summary>
        /// Pulls the service's current Score and applies it the same way as a ScoreUpdated
        /// notification, so the card can refresh without waiting for an event.
        /// </summary>
        public DelegateCommand UpdateScoreCommand => _updateScoreCommand ??= new DelegateCommand(() => { ExecuteUpdateScoreCommand(_trustedAdvisorScoreService.Score); });
        #endregion

        public bool HasFirstScan => _scannerController.GetLastScanTime() != null;
        public bool RunAnimation { get; }
        public bool IsLicensed => UiUtils.IsLicensedUser(_licenseService.LicenseStatePremium);

        public int Score
        {
            get => _score;
            set
            {
                SetProperty(ref _score, value);
                // Runs even when SetProperty found the value unchanged, so the service hears about
                // every assignment, including each one made by ExecuteUpdateScoreCommand.
                _trustedAdvisorScoreService.UpdateLastSeenScore(value);
            }
        }

        public int PreviousScore
        {
            get => _previousScore;
            set
            {
                SetProperty(ref _previousScore, value);
            }
        }

        public IPoliciesService PoliciesService { get; }

        /// <summary>
        /// The card click and the details link both ignore the automation id and open the same tab.
        /// </summary>
        private void ExecuteCardClickedCommand(string automationId)
        {
            OpenThisPcTab();
        }

        private void ExecuteViewDetailsCommand(string automationId)
        {
            OpenThisPcTab();
        }

        private void OpenThisPcTab()
        {
            // "source" identifies this card to whatever handles the modal event.
            _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PelvaZo.Enums.Enums.PrimaryModalType.SecurityAdvisor, new NavigationParameters
            {
                { "tab", PelvaZo.Enums.Enums.SecurityAdvisorTab.ThisPc },
                { "source", "TrustedAdvisorCard" }
            });
        }

        private void OnMainWindowActivated()
        {
            // On-demand states are refreshed only when the details region is registered with the
            // region manager; otherwise window activation does nothing here.
            if (_regionManager.Regions.ContainsRegionWithName("SecurityAdvisorDetailsRegion"))
            {
                _securityAdvisorService.UpdateOnDemandStates();
            }
        }

        private void ExecuteUpdateScoreCommand(int score)
        {
            // Send runs the delegate synchronously on the captured context and blocks the raising
            // thread until it finishes. PreviousScore is read before Score is assigned because the
            // Score setter calls UpdateLastSeenScore, and reading afterwards could return the new
            // value; moving from 70 to 85 should leave PreviousScore 70 and Score 85.
            _synchronizationContext.Send(_ =>
            {
                PreviousScore = _trustedAdvisorScoreService.LastSeenScore;
                Score = score;
            }, null);
        }

        private void ExecuteUnsubscribeServices()
        {
            _trustedAdvisorScoreService.ScoreUpdated -= ExecuteUpdateScoreCommand;
            _licenseService.LicenseStatePremiumChanged -= OnLicenseStatePremiumChanged;
            // Entries are null-checked, and clearing the list means a second call has no tokens
            // left to dispose again.
            _disposables.ForEach(x => x?.Dispose());
            _disposables.Clear();
        }

        /// <summary>
        /// The new state is not used; IsLicensed recomputes from the service when the binding
        /// re-reads it.
        /// </summary>
        private void OnLicenseStatePremiumChanged(_LicenseStateEnum _)
        {
            RaisePropertyChanged(nameof(IsLicensed));
        }
    }
}
