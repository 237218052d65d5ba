/*
 * Backs the "this PC" advisor view. On navigation it logs a show event and loads the details view
 * into its region. Four commands each select a monitored category and broadcast it through
 * SecurityAdvisorSelectedCategoryChangedEvent. Per-category resolved flags start from the
 * service's state and are refreshed whenever the service reports a changed monitored item. When
 * the ignored-items flag turns from false to true, the selection switches to critical issues.
 */
using PelvaZo.Core;
using PelvaZo.Events;
using PelvaZo.Interfaces;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using static PelvaZo.Core.SecurityAdvisorEnums;

namespace PelvaZo.ViewModels
{
    public class SecurityAdvisorThisPcViewModel : BindableBase, INavigationAware
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;
        private readonly ISecurityAdvisorService _securityAdvisorService;
        private readonly IAmplitudeService _amplitudeService;

        private DelegateCommand<string> _criticalIssuesCommand;
        private DelegateCommand<string> _warningsCommand;
        private DelegateCommand<string> _recommendationsCommand;
        private DelegateCommand<string> _ignoredIssuesCommand;
        
        /// <summary>
        /// Starts at the enum's default value until a command or the ignored-items rule sets it.
        /// </summary>
        private MonitoredCategory _selectedCategory;
        private bool _criticalIssuesResolved;
        private bool _warningsResolved;
        private bool _recommendationsResolved;
        private bool _ignoredIssuesResolved;

        public SecurityAdvisorThisPcViewModel(IEventAggregator eventAggregator, IRegionManager regionManager, ISecurityAdvisorService securityAdvisorService, IAmplitudeService amplitudeService)
        {
            _eventAggregator = eventAggregator;
            _regionManager = regionManager;
            _securityAdvisorService = securityAdvisorService;
            _amplitudeService = amplitudeService;
            // The flags start from the service's state (fields, so the setter does not switch the category).
            _criticalIssuesResolved = securityAdvisorService.IsCategoryResolved(MonitoredCategory.CriticalIssues);
            _warningsResolved = securityAdvisorService.IsCategoryResolved(MonitoredCategory.Warnings);
            _recommendationsResolved = securityAdvisorService.IsCategoryResolved(MonitoredCategory.Recommendations);
            _ignoredIssuesResolved = securityAdvisorService.IsCategoryResolved(MonitoredCategory.IgnoredItems);
            // Keeps the resolved flags in step with changes to items that the service monitors.
            _securityAdvisorService.MonitoredItemChanged += OnMonitoredItemChanged;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The source defaults to the card when the parameter is absent.
            if(!navigationContext.Parameters.TryGetValue("source", out string source))
            {
                source = "TrustedAdvisorCard";
            }
            // The null check also covers a source parameter that exists but holds null.
            _amplitudeService.AddEvent("Show TrustedAdvisor", new AmplitudeEventProperties
            {
                Source = source ?? "TrustedAdvisorCard"
            });
            // The details region is navigated again on every visit to this view.
            _regionManager.RequestNavigate("SecurityAdvisorDetailsRegion", "SecurityAdvisorDetailsView");
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;
        /// <summary>
        /// Logs the close event each time the view is left.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _amplitudeService.AddEvent("Close TrustedAdvisor");
        }

        #region Properties
        public MonitoredCategory SelectedCategory
        {
            get => _selectedCategory;
            set => SetProperty(ref _selectedCategory, value);
        }
        public bool CriticalIssuesResolved
        {
            get => _criticalIssuesResolved;
            set => SetProperty(ref _criticalIssuesResolved, value);
        }

        public bool WarningsResolved
        {
            get => _warningsResolved;
            set => SetProperty(ref _warningsResolved, value);
        }

        public bool RecommendationsResolved
        {
            get => _recommendationsResolved;
            set => SetProperty(ref _recommendationsResolved, value);
        }

        public bool IgnoredIssuesResolved
        { 
            get => _ignoredIssuesResolved;
            set
            {
                // When enabled, we show the critical issues. When disabled, we don't need to change. 
                if (!_ignoredIssuesResolved && value) { ExecuteCriticalIssuesCommand("buttonCriticalIssues"); }
                // The flag is stored only after the category switch, so anything reading
                // IgnoredIssuesResolved during that switch still sees false. A true-to-false
                // change switches nothing.
                SetProperty(ref _ignoredIssuesResolved, value);
            }
        }

        public DelegateCommand<string> CriticalIssuesCommand
        {
            get { return _criticalIssuesCommand ?? (_criticalIssuesCommand = new DelegateCommand<string>(ExecuteCriticalIssuesCommand)); }
        }

        public DelegateCommand<string> WarningsCommand
        {
            get { return _warningsCommand ?? (_warningsCommand = new DelegateCommand<string>(ExecuteWarningsCommand)); }
        }

        public DelegateCommand<string> RecommendationsCommand
        {
            get { return _recommendationsCommand ?? (_recommendationsCommand = new DelegateCommand<string>(ExecuteRecommendationsCommand)); }
        }

        public DelegateCommand<string> IgnoredIssuesCommand
        {
            get { return _ignoredIssuesCommand ?? (_ignoredIssuesCommand = new DelegateCommand<string>(ExecuteIgnoredIssuesCommand)); }
        }
        #endregion

        #region Commands
        /// <summary>
        /// The automation id is not used when selecting. The category is set first, and then the
        /// same value is published to subscribers of the category event.
        /// </summary>
        private void ExecuteCriticalIssuesCommand(string automationId)
        {
            SelectedCategory = MonitoredCategory.CriticalIssues;
            _eventAggregator.GetEvent<SecurityAdvisorSelectedCategoryChangedEvent>().Publish(SelectedCategory);
        }

        private void ExecuteWarningsCommand(string automationId)
        {
            SelectedCategory = MonitoredCategory.Warnings;
            _eventAggregator.GetEvent<SecurityAdvisorSelectedCategoryChangedEvent>().Publish(SelectedCategory);
        }

        private void ExecuteRecommendationsCommand(string automationId)
        {
            SelectedCategory = MonitoredCategory.Recommendations;
            _eventAggregator.GetEvent<SecurityAdvisorSelectedCategoryChangedEvent>().Publish(SelectedCategory);
        }

        private void ExecuteIgnoredIssuesCommand(string automationId)
        {
            SelectedCategory = MonitoredCategory.IgnoredItems;
            _eventAggregator.GetEvent<SecurityAdvisorSelectedCategoryChangedEvent>().Publish(SelectedCategory);
        }
        #endregion

        #region Logic
        /// <summary>
        /// Monitored item that was changed: add, edit, etc
        /// </summary>
        private void OnMonitoredItemChanged(SecurityAdvisorItem item)
        {
            // Only three categories update their own flag; IgnoredItems and any other category
            // fall through. For example, a changed Warnings item re-reads WarningsResolved and
            // then the ignored flag.
            switch (item.Category)
            {
                case MonitoredCategory.CriticalIssues:
                    CriticalIssuesResolved = _securityAdvisorService.IsCategoryResolved(item.Category);
                    break;
                case MonitoredCategory.Warnings:
                    WarningsResolved = _securityAdvisorService.IsCategoryResolved(item.Category);
                    break;
                case MonitoredCategory.Recommendations:
                    RecommendationsResolved = _securityAdvisorService.IsCategoryResolved(item.Category);
                    break;
            }
            // The ignored-items flag is re-read after every change and assigned through its
            // setter, so a false-to-true result also selects critical issues.
            IgnoredIssuesResolved = _securityAdvisorService.IsCategoryResolved(MonitoredCategory.IgnoredItems);
        }
        #endregion
    }
}
