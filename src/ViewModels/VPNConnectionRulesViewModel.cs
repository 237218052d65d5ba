/*
 * Shows the VPN connection rules split into Require and Bypass lists, one per tab, and lets the
 * user add or delete rules. Both lists are filled once in the constructor from the VPN service.
 * OnNavigatedTo then sets whether bypass rules are available and which tab is selected. Adding
 * hands the current tab's action and both lists to a secondary modal. Deleting asks for
 * confirmation through a dialog before removing the rule from the service and from the selected
 * tab's list.
 */
using System.Collections.ObjectModel;
using System.Linq;
using PelvaZo.Services.Dto;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using PelvaZo.Services.Interfaces;
using PelvaZo.Extensions;
using PelvaZo.Interfaces;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Services;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.ViewModels
{
    public class VPNConnectionRulesViewModel : BindableBase, INavigationAware
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IVPNService _vpnService;
        private readonly IDialogService _dialogService;
        private DelegateCommand _closeConnectionRulesCommand;
        private DelegateCommand<ConnectionRule> _deleteCommand;
        private DelegateCommand _addRuleCommand;
        private int _selectedTabIndex;
        private bool _isBypassAvailable;

        public VPNConnectionRulesViewModel(IEventAggregator eventAggregator, IVPNService vpnService, IDialogService dialogService)
        {
            _eventAggregator = eventAggregator;
            _vpnService = vpnService;
            _dialogService = dialogService;
            // Both lists are copies taken at construction and filtered by RuleAction. A rule with
            // any other action appears in neither list.
            RequireRules = new ObservableCollection<ConnectionRule>(_vpnService.ConnectionRules.Where(x => x.RuleAction == Draberia.Protection.Interop._VPNConnectionRuleAction.VPNCRA_Require).ToList());
            BypassRules = new ObservableCollection<ConnectionRule>(_vpnService.ConnectionRules.Where(x => x.RuleAction == Draberia.Protection.Interop._VPNConnectionRuleAction.VPNCRA_Bypass).ToList());
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Bypass is offered only when the driver type is Wireguard.
            IsBypassAvailable = _vpnService.VPNDriverType == Draberia.Protection.Interop._VPNDriverType.VPND_Wireguard;
            // The caller picks the opening tab: 0 is Require and 1 is Bypass, matching the checks
            // in the add and delete handlers.
            SelectedTabIndex = navigationContext.Parameters.GetValue<int>("SelectedTabIndex");
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;
        
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Closing only publishes the event. Deletions have already reached the service through
        /// RemoveConnectionRule.
        /// </summary>
        public DelegateCommand CloseConnectionRulesCommand => _closeConnectionRulesCommand ?? (_closeConnectionRulesCommand = new DelegateCommand(() =>
        {
            _eventAggregator.GetEvent<ClosePrimaryModalEvent>().Publish();
        }));

        public DelegateCommand<ConnectionRule> DeleteCommand => _deleteCommand ?? (_deleteCommand = new DelegateCommand<ConnectionRule>(ExecuteDeleteRuleCommand));

        public DelegateCommand AddRuleCommand => _addRuleCommand ?? (_addRuleCommand = new DelegateCommand(ExecuteAddRuleCommand));

        public ObservableCollection<ConnectionRule> RequireRules { get; set; }
        public ObservableCollection<ConnectionRule> BypassRules { get; set; }
        
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set => SetProperty(ref _selectedTabIndex, value);
        }
        
        public bool IsBypassAvailable
        {
            get => _isBypassAvailable;
            set => SetProperty(ref _isBypassAvailable, value);
        }
        
        /// <summary>
        /// Any tab index other than 0 maps to the Bypass action. Both collections are passed as the
        /// same instances bound here, so the add modal receives the lists the view shows.
        /// </summary>
        private void ExecuteAddRuleCommand()
        {
            var navigationParameters = new NavigationParameters
            {
                { "ruleAction", SelectedTabIndex == 0 ? Draberia.Protection.Interop._VPNConnectionRuleAction.VPNCRA_Require : Draberia.Protection.Interop._VPNConnectionRuleAction.VPNCRA_Bypass},
                { "requireRules", RequireRules },
                { "bypassRules", BypassRules }
            };
            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(SecondaryModalType.AddVPNConnectionRule, navigationParameters);
        }
        
        private void ExecuteDeleteRuleCommand(ConnectionRule connectionRule)
        {
            var confirmationModalParametersConfirmDelete = new DialogParameters
            {
                {"header", TranslationService.GetValue("DeleteItemConfirmation")},
                {"body", TranslationService.GetValue("DeleteItemConfirmationBody")},
                {"buttonTextPrimary", TranslationService.GetValue("Delete")},
                {"buttonTextSecondary", TranslationService.GetValue("Cancel")},
                {"buttonResultPrimary", ButtonResult.OK},
                {"buttonResultSecondary", ButtonResult.Cancel},
                {"title", TranslationService.GetValue("DeleteItemConfirmation")},
                {"height", 210},
                {"width", 460},
                {"automationID", "dialogDeleteRule"}
            };
            // The removal runs only when the dialog returns OK. Cancelling or closing the dialog
            // leaves the service and both lists untouched.
            _dialogService.ShowDialog("SimpleDialog", confirmationModalParametersConfirmDelete, (r) =>
            {
                if (r.Result == ButtonResult.OK)
                {
                    _vpnService.RemoveConnectionRule(connectionRule);
                    // The list to update is picked by the selected tab, not by the rule's
                    // RuleAction. With an index other than 0 or 1, only the service is updated.
                    switch (SelectedTabIndex)
                    {
                        case 0:
                            RequireRules.Remove(connectionRule);
                            break;
                        case 1:
                            BypassRules.Remove(connectionRule);
                            break;
                    }
                }
            });

        }
    }
}
