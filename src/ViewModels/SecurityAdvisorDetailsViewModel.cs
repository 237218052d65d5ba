/*
 * Keeps four fixed sets of cards (critical issues, warnings, recommendations and ignored) filled
 * with items from the security advisor service, and keeps them in step as the service reports
 * changes. Initialize builds the cards and sorts the service's current items into them. Later
 * changes arrive through OnMonitoredItemChanged, which runs them on the UI context captured at
 * construction. The action, ignore and restore commands send items back to the service. The action
 * is held back for non-premium users, and ignoring needs confirmation in a dialog. License and
 * service events become property-change notifications or are published as aggregator modal and
 * navigation events.
 */
using Draberia.Protection.Interop;
using PelvaZo.Core.Enums;
using PelvaZo.Core.Events;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Interfaces;
using PelvaZo.Models;
using PelvaZo.Services;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using static PelvaZo.Enums.Enums;
using SecurityAdvisorEnums = PelvaZo.Core.SecurityAdvisorEnums;

namespace PelvaZo.ViewModels
{
    public class SecurityAdvisorDetailsViewModel : BindableBase, INavigationAware
    {
        #region Class fields

        private readonly IEventAggregator _eventAggregator;

        private readonly ISecurityAdvisorService _securityAdvisorService;
        private readonly ILicenseService _licenseService;
        private readonly IDialogService _dialogService;
        private readonly IPoliciesService _policiesService;

        /// <summary>
        /// Set only from the aggregator's selected-category event and exposed for binding; nothing
        /// in this class reads it to filter cards.
        /// </summary>
        private SecurityAdvisorEnums.MonitoredCategory _selectedCategory;

        /// <summary>
        /// Each command field stays null until its property getter is first read, which creates the
        /// command once and reuses it afterwards.
        /// </summary>
        private DelegateCommand<object> _actionCommand;
        private DelegateCommand<object> _ignoreCommand;
        private DelegateCommand<object> _restoreCommand;
        private DelegateCommand<SecurityAdvisorItem> _actionCompletedCommand;

        /// <summary>
        /// Sent as the "navigationSource" parameter when the GoPremium modal is published from
        /// OnActionCommand.
        /// </summary>
        private readonly string _rootTelemetry = "TrustedAdvisor";

        /// <summary>
        /// These three flags mirror the service's IsCategoryIgnored for each category. They are set
        /// in Initialize and refreshed whenever OnMonitoredItemChanged handles an item of that
        /// category.
        /// </summary>
        private bool _criticalIssuesIgnored;
        private bool _warningsIgnored;
        private bool _recommendationsIgnored;

        /// <summary>
        /// Captured from whichever thread runs the constructor. OnMonitoredItemChanged relies on it
        /// to apply collection and flag changes on that thread.
        /// </summary>
        private readonly SynchronizationContext _uiContext = SynchronizationContext.Current;

        #endregion

        #region Constructor

        public SecurityAdvisorDetailsViewModel(
            IEventAggregator eventAggregator,
            ISecurityAdvisorService securityAdvisorService,
            ILicenseService licenseService,
            ITelemetryService telemetryService,
            IDialogService dialogService,
            IPoliciesService policiesService)
        {
            _eventAggregator = eventAggregator;
            _securityAdvisorService = securityAdvisorService;
            _licenseService = licenseService;
            _dialogService = dialogService;
            _policiesService = policiesService;

            // Only raises the notification; the IsUserLicensed getter asks the license service
            // again on every read, so the event argument is not needed.
            _licenseService.LicenseStatePremiumChanged += _ =>
            {
                RaisePropertyChanged(nameof(IsUserLicensed));
            };

            // Cards are built and filled before the service and aggregator handlers below are
            // attached, so the collections exist before this view model receives any change event.
            Initialize();
            eventAggregator.GetEvent<SecurityAdvisorSelectedCategoryChangedEvent>().Subscribe(OnSelectedCategoryChanged);
            _securityAdvisorService.MonitoredItemChanged += OnMonitoredItemChanged;

            // Navigates the main content region to the tamper protection settings page first, then
            // opens the tamper protection modal over it.
            _securityAdvisorService.OpenTamperProtectionPanel += delegate
            {
                eventAggregator.GetEvent<MainContentRegionNavigationRequested>().Publish(IMainContentRegionNavigationParams.Settings(SettingsPage.TamperProtection));
                eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.TamperProtection);
            };

            _securityAdvisorService.OpenScannerPanel += delegate
            {
                eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.Scanner);
            };
        }

        #endregion

        #region INavigation

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Each navigation to this view asks the service to refresh its on-demand states.
            _securityAdvisorService.UpdateOnDemandStates();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true for every context lets Prism reuse this one instance whenever the
            // view is navigated to.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }


        #endregion

        public IPoliciesService PoliciesService
        {
            get
            {
                return _policiesService;
            }
        }

        public bool IsUserLicensed
        {
            get
            {
                // Computed on each read from the service's current premium state rather than
                // cached.
                return UiUtils.IsLicensedUser(_licenseService.LicenseStatePremium);
            }
        }


        /// <summary>
        /// The four collections are assigned once in Initialize. Their setters raise no change
        /// notification, so assigning a new collection later would not reach existing bindings.
        /// </summary>
        public ObservableCollection<SecurityAdvisorCardModel> CriticalIssues { get; set; }


        public ObservableCollection<SecurityAdvisorCardModel> Warnings { get; set; }


        public ObservableCollection<SecurityAdvisorCardModel> Recommendations { get; set; }


        public ObservableCollection<SecurityAdvisorCardModel> IgnoredIssues { get; set; }


        /// <summary>
        /// SetProperty raises PropertyChanged only when the value actually changes, so refreshing a
        /// flag with the same value is silent.
        /// </summary>
        public bool CriticalIssuesIgnored
        {
            get
            {
                return _criticalIssuesIgnored;
            }
            set
            {
                SetProperty(ref _criticalIssuesIgnored, value);
            }
        }

        public bool WarningsIgnored
        {
            get
            {
                return _warningsIgnored;
            }
            set
            {
                SetProperty(ref _warningsIgnored, value);
            }
        }

        public bool RecommendationsIgnored
        {
            get
            {
                return _recommendationsIgnored;
            }
            set
            {
                SetProperty(ref _recommendationsIgnored, value);
            }
        }

        public SecurityAdvisorEnums.MonitoredCategory SelectedCategory
        {
            get
            {
                return _selectedCategory;
            }
            set
            {
                SetProperty(ref _selectedCategory, value);
            }
        }

        public DelegateCommand<object> ActionCommand
        {
            get
            {
                if (_actionCommand == null)
                {
                    _actionCommand = new DelegateCommand<object>(OnActionCommand);
                }
                return _actionCommand;
            }
        }

        public DelegateCommand<object> IgnoreCommand
        {
            get
            {
                if (_ignoreCommand == null)
                {
                    _ignoreCommand = new DelegateCommand<object>(OnIgnoreCommand);
                }
                return _ignoreCommand;
            }
        }

        public DelegateCommand<object> RestoreCommand
        {
            get
            {
                if (_restoreCommand == null)
                {
                    _restoreCommand = new DelegateCommand<object>(OnRestoreCommand);
                }
                return _restoreCommand;
            }
        }

        /// <summary>
        /// Typed to SecurityAdvisorItem, unlike the other three commands, which take object and
        /// check the type themselves.
        /// </summary>
        public DelegateCommand<SecurityAdvisorItem> ActionCompletedCommand
        {
            get
            {
                if (_actionCompletedCommand == null)
                {
                    _actionCompletedCommand = new DelegateCommand<SecurityAdvisorItem>(OnActionCompletedCommand);
                }
                return _actionCompletedCommand;
            }
        }

        #region Event Handlers


        /// <summary>
        /// Card layout: Protection and Scanner under critical issues; Scanner, Definitions and
        /// Protocol under warnings; Updates and Maintenance under recommendations. The ignored set
        /// has one card for each of the six cards. Scanner is the only card that appears in two
        /// categories, which is why AddItemToCard also checks the category for it.
        /// </summary>
        private void Initialize()
        {
            CriticalIssues = new ObservableCollection<SecurityAdvisorCardModel>
            {
                new SecurityAdvisorCardModel(SecurityAdvisorEnums.MonitoredCategory.CriticalIssue, SecurityAdvisorEnums.MonitoredCard.Protection),
                new SecurityAdvisorCardModel(SecurityAdvisorEnums.MonitoredCategory.CriticalIssue, SecurityAdvisorEnums.MonitoredCard.Scanner)
            };

            Warnings = new ObservableCollection<SecurityAdvisorCardModel>
            {
                new SecurityAdvisorCardModel(SecurityAdvisorEnums.MonitoredCategory.Warning, SecurityAdvisorEnums.MonitoredCard.Scanner),
                new SecurityAdvisorCardModel(SecurityAdvisorEnums.MonitoredCategory.Warning, SecurityAdvisorEnums.MonitoredCard.Definitions),
                new SecurityAdvisorCardModel(SecurityAdvisorEnums.MonitoredCategory.Warning, SecurityAdvisorEnums.MonitoredCard.Protocol)
            };

            Recommendations = new ObservableCollection<SecurityAdvisorCardModel>
            {
                new SecurityAdvisorCardModel(SecurityAdvisorEnums.MonitoredCategory.Recommendation, SecurityAdvisorEnums.MonitoredCard.Updates),
                new SecurityAdvisorCardModel(SecurityAdvisorEnums.MonitoredCategory.Recommendation, SecurityAdvisorEnums.MonitoredCard.Maintenance)

            };

            IgnoredIssues = new ObservableCollection<SecurityAdvisorCardModel>
            {
                new SecurityAdvisorCardModel(SecurityAdvisorEnums.MonitoredCategory.Ignored, SecurityAdvisorEnums.MonitoredCard.Protection),
                new SecurityAdvisorCardModel(SecurityAdvisorEnums.MonitoredCategory.Ignored, SecurityAdvisorEnums.MonitoredCard.Scanner),
                new SecurityAdvisorCardModel(SecurityAdvisorEnums.MonitoredCategory.Ignored, SecurityAdvisorEnums.MonitoredCard.Definitions),
                new SecurityAdvisorCardModel(SecurityAdvisorEnums.MonitoredCategory.Ignored, SecurityAdvisorEnums.MonitoredCard.Protocol),
                new SecurityAdvisorCardModel(SecurityAdvisorEnums.MonitoredCategory.Ignored, SecurityAdvisorEnums.MonitoredCard.Updates),
                new SecurityAdvisorCardModel(SecurityAdvisorEnums.MonitoredCategory.Ignored, SecurityAdvisorEnums.MonitoredCard.Maintenance)

            };

            // Every existing item is sorted into a card before the ignored flags are read, so the
            // flags reflect the service's current state.
            foreach (var monitoredItem in _securityAdvisorService.MonitoredItems)
            {
                AddItemToCard(monitoredItem);
            }

            CriticalIssuesIgnored = _securityAdvisorService.IsCategoryIgnored(SecurityAdvisorEnums.MonitoredCategory.CriticalIssue);
            WarningsIgnored = _securityAdvisorService.IsCategoryIgnored(SecurityAdvisorEnums.MonitoredCategory.Warning);
            RecommendationsIgnored = _securityAdvisorService.IsCategoryIgnored(SecurityAdvisorEnums.MonitoredCategory.Recommendation);
        }

        /// <summary>
        /// Places an item by its card, using the category only to split Scanner between two
        /// collections. Single throws unless exactly one card in the chosen collection matches.
        /// Ignored items go only to the ignored card with the same Card, whatever their category.
        /// For example, a Scanner item with Category Warning and Ignored false lands on the
        /// Warnings Scanner card. The same item with Ignored true lands on the IgnoredIssues
        /// Scanner card instead.
        /// </summary>
        private void AddItemToCard(SecurityAdvisorItem item)
        {
            if (item.Ignored)
            {
                IgnoredIssues.Single(c => c.Card == item.Card).AddOrUpdateItem(item);
                return;
            }
            switch (item.Card)
            {
                // A Protection item goes to critical issues regardless of its category.
                case SecurityAdvisorEnums.MonitoredCard.Protection:
                    CriticalIssues.Single(c => c.Card == item.Card).AddOrUpdateItem(item);
                    break;
                case SecurityAdvisorEnums.MonitoredCard.Scanner:
                    // A Scanner item whose category is neither CriticalIssue nor Warning matches
                    // no case and is not added anywhere.
                    switch (item.Category)
                    {
                        case SecurityAdvisorEnums.MonitoredCategory.CriticalIssue:
                            CriticalIssues.Single(c => c.Card == item.Card).AddOrUpdateItem(item);
                            break;
                        case SecurityAdvisorEnums.MonitoredCategory.Warning:
                            Warnings.Single(c => c.Card == item.Card).AddOrUpdateItem(item);
                            break;
                    }
                    break;
                case SecurityAdvisorEnums.MonitoredCard.Definitions:
                    Warnings.Single(c => c.Card == item.Card).AddOrUpdateItem(item);
                    break;
                case SecurityAdvisorEnums.MonitoredCard.Protocol:
                    Warnings.Single(c => c.Card == item.Card).AddOrUpdateItem(item);
                    break;
                case SecurityAdvisorEnums.MonitoredCard.Updates:
                    Recommendations.Single(c => c.Card == item.Card).AddOrUpdateItem(item);
                    break;
                case SecurityAdvisorEnums.MonitoredCard.Maintenance:
                    Recommendations.Single(c => c.Card == item.Card).AddOrUpdateItem(item);
                    break;
            }

        }

        /// <summary>
        /// Unlike AddItemToCard, this chooses the collection by the item's category and then looks
        /// up the card, so the item's card must exist in that category's collection or Single
        /// throws. Send runs the body synchronously on the captured UI context, so the service's
        /// raising thread waits until the collections are updated. Each change moves the item
        /// between the ignored card and its category card. Ignored adds or updates it in the
        /// ignored card and removes it from the category card. Not ignored does the reverse.
        /// </summary>
        private void OnMonitoredItemChanged(SecurityAdvisorItem item)
        {
            _uiContext.Send(_ =>
            {
                if (item.Ignored)
                {
                    IgnoredIssues.Single(cardModel => cardModel.Card == item.Card).AddOrUpdateItem(item);
                }
                else
                {
                    // Removal is attempted even if the item was never ignored; this code does not
                    // check whether it is on the card.
                    IgnoredIssues.Single(d => d.Card == item.Card).RemoveItem(item);
                }
                // Example: a Warning item on the Definitions card arriving with Ignored true is
                // added to the IgnoredIssues Definitions card and removed from the Warnings
                // Definitions card. WarningsIgnored is then refreshed. A category with no case
                // here only has its ignored card touched, and no flag is refreshed.
                switch (item.Category)
                {
                    case SecurityAdvisorEnums.MonitoredCategory.CriticalIssue:
                        if (item.Ignored)
                        { 
                            CriticalIssues.Single(cardModel => cardModel.Card == item.Card).RemoveItem(item);
                        }
                        else
                        { 
                            CriticalIssues.Single(cardModel => cardModel.Card == item.Card).AddOrUpdateItem(item);
                        }
                        // Read after the card change, so the flag reflects the service's answer
                        // once this item's change is applied.
                        CriticalIssuesIgnored = _securityAdvisorService.IsCategoryIgnored(item.Category);
                        break;
                    case SecurityAdvisorEnums.MonitoredCategory.Warning:
                        if (item.Ignored)
                        { 
                            Warnings.Single(cardModel => cardModel.Card == item.Card).RemoveItem(item);
                        }
                        else
                        { 
                            Warnings.Single(cardModel => cardModel.Card == item.Card).AddOrUpdateItem(item);
                        }
                        WarningsIgnored = _securityAdvisorService.IsCategoryIgnored(item.Category);
                        break;
                    case SecurityAdvisorEnums.MonitoredCategory.Recommendation:
                        if (item.Ignored)
                        { 
                            Recommendations.Single(cardModel => cardModel.Card == item.Card).RemoveItem(item);
                        }
                        else
                        { 
                            Recommendations.Single(cardModel => cardModel.Card == item.Card).AddOrUpdateItem(item);
                        }
                        RecommendationsIgnored = _securityAdvisorService.IsCategoryIgnored(item.Category);
                        break;
                }
            }, null);
        }

        /// <summary>
        /// Called by the aggregator event subscribed in the constructor.
        /// </summary>
        private void OnSelectedCategoryChanged(SecurityAdvisorEnums.MonitoredCategory selectedCategory)
        {
            SelectedCategory = selectedCategory;
        }

        /// <summary>
        /// Parameters that are not a SecurityAdvisorItem, including null, are ignored.
        /// </summary>
        private void OnActionCommand(object parameter)
        {
            if (parameter is SecurityAdvisorItem item)
            {
                // Only the combination of no premium features and a premium item is held back. For
                // example, HasPremiumFeatures false with IsPremiumFeature true publishes GoPremium
                // and returns without resolving. Every other combination falls through to
                // ResolveItem.
                if (!_licenseService.HasPremiumFeatures && item.IsPremiumFeature)
                {
                    _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(SecondaryModalType.GoPremium, new NavigationParameters
                    {
                        {"isPremiumFeature",  true },
                        {"navigationSource", _rootTelemetry }
                    });

                    return;
                }

                _securityAdvisorService.ResolveItem(item);
            }
        }

        /// <summary>
        /// Clears ItemResolved on the item passed back by the view; a null parameter does nothing.
        /// </summary>
        private void OnActionCompletedCommand(SecurityAdvisorItem item)
        {
            if (item is null)
            {
                return;
            }
            item.ItemResolved = false;
        }

        /// <summary>
        /// Ignoring asks for confirmation first. The dialog's texts come from TranslationService,
        /// and its size and automation ID are passed as parameters to the dialog registered as
        /// "SimpleDialog".
        /// </summary>
        private void OnIgnoreCommand(object parameter)
        {
            if (parameter is SecurityAdvisorItem item)
            {
                var dialogParams = new DialogParameters()
            {
                { "header", TranslationService.GetValue("IgnoreSecurityAdvisorItemHeader") },
                { "body", TranslationService.GetValue("IgnoreSecurityAdvisorItemBody") },
                { "buttonTextPrimary", TranslationService.GetValue("Ignore") },
                { "buttonTextSecondary", TranslationService.GetValue("Cancel") },
                { "buttonResultPrimary", ButtonResult.Yes },
                { "buttonResultSecondary", ButtonResult.No },
                    { "title", TranslationService.GetValue("IgnoreSecurityAdvisorItemHeader") },
                    { "height", 252 },
                    { "width", 508 },
                    { "automationID", "dialogIgnoreSecurityAdvisorItem" }
                };

                // The callback captures the item. Only a Yes result calls IgnoreItem; a No or any
                // other result leaves the item as it is.
                _dialogService.ShowDialog("SimpleDialog", dialogParams, r =>
                {
                    if (r.Result == ButtonResult.Yes)
                    {
                        _securityAdvisorService.IgnoreItem(item);
                    }
                });

            }

        }

        /// <summary>
        /// Unlike ignoring, restoring needs no confirmation. Non-item parameters are ignored, and
        /// the second argument is always passed as true.
        /// </summary>
        private void OnRestoreCommand(object parameter)
        {
            if (parameter is SecurityAdvisorItem item)
            {
                _securityAdvisorService.RestoreItem(item, true);
            }
        }

        #endregion
    }
}
