using PelvaZo.Events;
using PelvaZo.Interfaces;
using Prism.Mvvm;
using PelvaZo.Navigation;
using PelvaZo.Services.Interfaces;
using PelvaZo.UICommon;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using PelvaZo.Core.Enums;
using static PelvaZo.Core.Localization.TranslatedStrings.UIInformation;
using static PelvaZo.Core.Localization.TranslatedStrings.UIInformation.Troubleshooting;
using static PelvaZo.Core.Policies.PolicyEnums.Tamper;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// Panel with tabbed detection history. Every tab change, and the initial tab, is checked
    /// against tamper-protection locks.
    /// </summary>
    public class DetectionHistoryPanelViewModel : BindableBase, INavigationAware
    {
        readonly IEventAggregator _eventAggregator;
        readonly ILogger _logger;
        readonly IDialogService _dialogService;
        readonly IPoliciesService _policiesService;
        readonly INavigationService _navigationService;
        readonly Dictionary<int, Func<bool>> _tamperProtectionTabChecks;
        int _selectedTabIndex;
        DelegateCommand<int?> _checkTamperProtectionCommand;

        DelegateCommand<string> _closeCommand = null;
        public DetectionHistoryPanelViewModel(IEventAggregator eventAggregator,
            ILoggerFactory loggerFactory,
            IDialogService dialogService,
            IPoliciesService policiesService,
            INavigationService navigationService)
        {
            _eventAggregator = eventAggregator;
            _logger = loggerFactory.CreateLogger<DetectionHistoryPanelViewModel>();
            _dialogService = dialogService;
            _policiesService = policiesService;
            _navigationService = navigationService;

            // keep up to date with tab indexes (XAML)
            _tamperProtectionTabChecks = new Dictionary<int, Func<bool>>
            {
                { (int)DetectionHistoryTab.QuarantinedItems, ()=> TamperProtectionUtils.IsTamperLock((uint)TamperProtectionAreaMask.Quarantine, _policiesService.ProtectedAreas) },
                { (int)DetectionHistoryTab.AllowList, ()=> TamperProtectionUtils.IsTamperLock((uint)TamperProtectionAreaMask.AllowList, _policiesService.ProtectedAreas) || TamperProtectionUtils.IsTamperLock((uint)TamperProtectionAreaMask.Exclusions, _policiesService.ProtectedAreas) },
                { (int)DetectionHistoryTab.History, ()=> TamperProtectionUtils.IsTamperLock((uint)TamperProtectionAreaMask.Settings, _policiesService.ProtectedAreas) },
                { (int)DetectionHistoryTab.DetectionOverview, ()=> false }
            };
        }

        #region INavigationAware
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The field is written directly and the setter is bypassed, so HandleTabNavigation
            // runs once, below, with the incoming parameters.
            if (navigationContext.Parameters.TryGetValue(DataParameters.tab, out DetectionHistoryTab tab))
            {
                _selectedTabIndex = (int)tab;
                RaisePropertyChanged(nameof(SelectedTabIndex));
            }
            HandleTabNavigation(navigationContext.Parameters);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Leaving the panel resets the navigation state to None.
            _navigationService.TransitionToState(NavigationState.None);
        }
        #endregion

        public DelegateCommand<string> CloseCommand
        {
            get { return _closeCommand = _closeCommand ?? new DelegateCommand<string>(OnCloseCommand); }
        }

        /// <summary>
        /// Tamper protection should be applied when detection tabs are changed and when the detection panel is initially opened.
        /// For the latter, in certain flows the selected tab isn't changed, yet the user should be locked out per tamper protection rules.
        /// Adding this command then allows the change handler to check the current (or initial) tab index when appropriate.
        /// </summary>
        public DelegateCommand<int?> CheckTamperProtectionCommand
        {
            // A null index becomes 0, the first tab. The boolean result of the check is discarded.
            get { return _checkTamperProtectionCommand = _checkTamperProtectionCommand ?? new DelegateCommand<int?>((tabIndex) => CheckTamperProtection(tabIndex.GetValueOrDefault())); }
        }

        public int SelectedTabIndex
        {
            get
            {
                return _selectedTabIndex;
            }

            set
            {
                SetProperty(ref _selectedTabIndex, value);
                // This runs even when the value is unchanged, so assigning the same index repeats
                // the transition.
                HandleTabNavigation();
            }
        }

        #region private methods
        void HandleTabNavigation(NavigationParameters navigationParameters = null)
        {
            switch (SelectedTabIndex)
            {
                case (int)DetectionHistoryTab.QuarantinedItems:
                // Any index not matched below, including -1, goes to the quarantine state.
                default:
                    {
                        _navigationService.TransitionToState(NavigationState.DetectionHistoryQuarantine, navigationParameters);
                        break;
                    }
                case (int)DetectionHistoryTab.AllowList:
                    {
                        // The allow list ignores incoming parameters and always hides its header.
                        _navigationService.TransitionToState(NavigationState.DetectionHistoryAllowedList, new NavigationParameters
                        {
                            { DataParameters.HideHeader, true }
                        });
                        break;
                    }
                case (int)DetectionHistoryTab.History:
                    {
                        _navigationService.TransitionToState(NavigationState.DetectionHistoryHistory, navigationParameters);
                        break;
                    }
                case (int)DetectionHistoryTab.DetectionOverview:
                    {
                        _navigationService.TransitionToState(NavigationState.DetectionHistoryOverview, navigationParameters);
                        break;
                    }
            }
        }

        void OnCloseCommand(string automationId)
        {
            _eventAggregator.GetEvent<ClosePrimaryModalEvent>().Publish();
        }

        bool CheckTamperProtection(int tabIndex)
        {
            // Indexes past the History tab skip every lock and return false, the same value as a
            // locked tab.
            if (tabIndex > (int)DetectionHistoryTab.History)
            {
                return false;
            }

            // The History tab and any negative index fall to the Settings lock. The allow list tab checks
            // AllowList and Exclusions here, as its entry in _tamperProtectionTabChecks does.
            var tabTamperLocks = tabIndex switch
            {
                (int)DetectionHistoryTab.QuarantinedItems => new uint[] { (uint)TamperProtectionAreaMask.Quarantine },
                (int)DetectionHistoryTab.AllowList => new uint[] { (uint)TamperProtectionAreaMask.AllowList, (uint)TamperProtectionAreaMask.Exclusions },
                _ => new uint[] { (uint)TamperProtectionAreaMask.Settings },
            };
            // All stops at the first locked mask. At most one lock check runs past an unlocked
            // area, and later masks are not checked. For the allow list tab, Exclusions is
            // checked only when AllowList is not locked.
            if (tabTamperLocks.All((mask) => !TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, mask)))
            {
                return true;
            }

            // prevent locked tabs from being viewed. (tab bar clicks won't register)
            tabIndex = -1;
            // These checks read ProtectedAreas directly without the dialog service. Evaluation
            // stops at the first unlocked tab found.
            foreach (var tab in _tamperProtectionTabChecks.Where((i) => !i.Value()))
            {
                tabIndex = tab.Key;
                break;
            }
            // This is reached only if every entry reports locked.
            if (tabIndex == -1) // all locked, close panel
            {
                _eventAggregator.GetEvent<ClosePrimaryModalEvent>().Publish();
            }
            else
            {
                // Assigning through the property runs HandleTabNavigation for the fallback tab.
                SelectedTabIndex = tabIndex;
            }
            return false;
        }
        #endregion
    }
}
