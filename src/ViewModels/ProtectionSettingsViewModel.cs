/*
 * Backs the protection settings page: each switch on the page reads and writes one service, and
 * its value shows as on only when the user holds a premium licence. Setters for the protection
 * layers first pass a tamper-protection check, then start or stop the service depending on its
 * current status. Service events raise property changes, so the bound view re-reads values that
 * change outside the page. Commands either open a modal through the event aggregator or ask for
 * confirmation in a simple dialog first. Unlicensed users are sent to the upgrade modal.
 */
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Linq;
using System.Windows;
using PelvaZo.Services;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using PelvaZo.Interfaces;
using PelvaZo.Events;
using PelvaZo.Enums;
using Draberia.Protection.Interop;
using PelvaZo.Extensions;
using PelvaZo.Core.Interfaces;
using PelvaZo.UICommon;
using static PelvaZo.Enums.Enums;
namespace PelvaZo.ViewModels
{
    /// <summary>
    /// Because the class is also an IRegionMemberLifetime and its KeepAlive is false, Prism removes
    /// the view from the region once it is deactivated, and a new instance is built on the next
    /// visit.
    /// </summary>
    public class ProtectionSettingsViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
    {

        /// <summary>
        /// Sent as the navigationSource parameter every time the upgrade modal is published from
        /// this page.
        /// </summary>
        readonly string _rootTelemetry = "Settings.pageProtection";

        /// <summary>
        /// The tamper-protection area that guards these settings. Every toggle setter and the
        /// restore command pass it to TamperProtectionUtils.TamperProtectionLock.
        /// </summary>
        const uint TpCategoryBitmaskSettings = (uint)TamperProtectionArea.PreferencesHardening;

        readonly IDialogService _dialogService;
        readonly IRTPService _rtpService;
        readonly IMWACService _mwacService;
        readonly IARWService _arwService;
        readonly IAEService _aeService;
        readonly ILicenseService _licenseService;
        readonly IEventAggregator _eventAggregator;
        readonly IPoliciesService _policiesService;
        readonly IOSFacilities _osFacilities;
        readonly ICleanService _cleanService;
        readonly ICustomizationService _customizationService;
        

        /// <summary>
        /// Stores the injected services and subscribes to their events. None of the handlers are
        /// detached, so they live as long as the services hold them.
        /// </summary>
        public ProtectionSettingsViewModel(
            IDialogService dialogService,
            IRTPService rtpService,
            IMWACService mwacService,
            IARWService arwService,
            IAEService aeService,
            ILicenseService licenseService,
           IEventAggregator eventAggregator,
           IPoliciesService policiesService,
           IOSFacilities osFacilities,
           ICleanService cleanService,
           ICustomizationService customizationService
           )
        {

            _dialogService = dialogService;
            _rtpService = rtpService;
            _mwacService = mwacService;
            _arwService = arwService;
            _aeService = aeService;
            _licenseService = licenseService;
            _eventAggregator = eventAggregator;
            _policiesService = policiesService;
            _osFacilities = osFacilities;
            _cleanService = cleanService;
            _customizationService = customizationService;


            

            // A licence change alters what every licence-gated getter returns, so one handler
            // refreshes them all.
            _licenseService.LicenseStatePremiumChanged += OnLicenseStatePremiumChanged;
            // Both the state event and the status event of a layer only raise that layer's
            // property. The binding then calls the getter again and reads the new value from the
            // service.
            _mwacService.ProtectionStateChanged += mwac => RaisePropertyChanged(nameof(WebProtection));
            _mwacService.ProtectionStatusChanged += mwac => RaisePropertyChanged(nameof(WebProtection));
            _rtpService.ProtectionStateChanged += rtp => RaisePropertyChanged(nameof(MalwareProtection));
            _rtpService.ProtectionStatusChanged += rtp => RaisePropertyChanged(nameof(MalwareProtection));
            _arwService.ProtectionStateChanged += arw => RaisePropertyChanged(nameof(RansomwareProtection));
            _arwService.ProtectionStatusChanged += arw => RaisePropertyChanged(nameof(RansomwareProtection));
            // Exploit protection state changes go through OnProtectionStateChange, so the attachment
            // option is re-synced as well as refreshed; a status change only refreshes, and leaves
            // the user's option alone.
            _aeService.ProtectionStateChanged += ae => OnProtectionStateChange();
            _aeService.ProtectionStatusChanged += ae => RaisePropertyChanged(nameof(ExploitProtection));
            _aeService.OptionChanged += OnOptionChanged;

            // Turning auto-clean on or off outside the page also drives the mass-unquarantine flag
            // to the same value. Both switches are then refreshed.
            _rtpService.AutoCleanChanged += newState =>
            {
                RaisePropertyChanged(nameof(AutomaticallyQuarantineMalware));
                _cleanService.EnableMassUnquarantine = newState;
                RaisePropertyChanged(nameof(AutomaticallyUnquarantineFalsePositive));
            };

            // Protected areas, restricted access and the tamper setting itself can all change what
            // the TamperProtection getter returns, or whether it is locked, so each one raises it
            // again.
            _policiesService.ProtectedAreasChanged += _ =>
            {
                RaisePropertyChanged(nameof(TamperProtection));
            };

            _policiesService.RestrictAccessChanged += _ =>
            {
                RaisePropertyChanged(nameof(TamperProtection));
            };

            _policiesService.TamperProtectionChanged += _ => RaisePropertyChanged(nameof(TamperProtection));

            // Brute-force state is held by the web protection service, so its event is subscribed
            // there.
            _mwacService.BFPStateChanged += _ =>
            {
                RaisePropertyChanged(nameof(BruteForceProtection));
            };

        }

        #region NavigationAware
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Returning true lets Prism reuse the instance that is already in the region instead of
        /// creating a new one while it is alive.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
        #endregion


        #region ExecuteMethods


        #region Configure Protected Apps
        private DelegateCommand<string> _configureProtectedAppsCommand;
        /// <summary>
        /// The command is created the first time the property is read, and that instance is
        /// returned from then on.
        /// </summary>
        public DelegateCommand<string> ConfigureProtectedAppsCommand => _configureProtectedAppsCommand ?? (_configureProtectedAppsCommand = new DelegateCommand<string>(OnConfigureProtectedAppsCommand));

      
        /// <summary>
        /// Uses the same three-way branch as the advanced exploit command: unlicensed users get the
        /// upsell, protection that is already on opens the modal directly, and otherwise the user
        /// is asked to turn exploit protection on first.
        /// </summary>
        private void OnConfigureProtectedAppsCommand(string automationId)
        {
            // Not Licensed
            if (!IsUserLicensed)
            {
                _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(SecondaryModalType.UpgradePremiumModal, new NavigationParameters
                {
                    {"isPremiumFeature", true },
                    {"navigationSource", _rootTelemetry }
                });
                return;
            }
            // Always go straight to protection apps when turned on
            if (ExploitProtection)
            {
                _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.ProtectedApplications);
            }
            else
            {
                ShowTurnOnExploitProtectionDialog(PrimaryModalType.ProtectedApplications);
            }
        }
        #endregion
      
        #region Configure Advanced Exploit Protection
        private DelegateCommand<string> _configureAdvancedExploitProtectionCommand;
        public DelegateCommand<string> ConfigureAdvancedExploitProtectionCommand => _configureAdvancedExploitProtectionCommand ??= new(OnConfigureAdvancedExploitProtectionCommand);

        
        private void OnConfigureAdvancedExploitProtectionCommand(string automationId)
        {
            // Not Licensed
            if (!IsUserLicensed)
            {
                _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(SecondaryModalType.UpgradePremiumModal, new NavigationParameters
                {
                    {"isPremiumFeature", true },
                    {"navigationSource", _rootTelemetry }
                });
                return;
            }
            // Always go straight to aep when turned on
            if (ExploitProtection)
            {
                _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.AdvancedExploitProtectionSettings);
            }
            else
            {
                ShowTurnOnExploitProtectionDialog(PrimaryModalType.AdvancedExploitProtectionSettings);
            }

        }

        /// <summary>
        /// A null modal type only asks the user to turn exploit protection on. A non-null one also
        /// opens that modal after the user confirms.
        /// </summary>
        private void ShowTurnOnExploitProtectionDialog(PrimaryModalType? primaryModalType)
        {
            var dialogParameters = new DialogParameters
            {
                { "title", TranslationService.GetValue("TurnOnExploitProtectionHeader") },
                { "header", TranslationService.GetValue("TurnOnExploitProtectionHeader") },
                { "body", TranslationService.GetValue("TurnOnExploitProtectionDescription") },
                { "buttonTextPrimary", TranslationService.GetValue("TurnOn") },
                { "buttonTextSecondary", TranslationService.GetValue("Cancel") },
                { "buttonResultPrimary", ButtonResult.OK },
                { "buttonResultSecondary", ButtonResult.Cancel },
                { "height", 160},
                { "width", 460},
                {"automationID", "dialogTurnOnExploitProtection"}
            };
            
            // On OK, the ExploitProtection setter runs its own tamper check and starts the service
            // only when its status is Misconfigured. The modal is published after that, whatever
            // the result of the check.
            _dialogService.ShowDialog("SimpleDialog", dialogParameters, r =>
            {
                if (r.Result == ButtonResult.OK)
                {
                    ExploitProtection = true;
                    if (primaryModalType != null)
                    {
                        _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(primaryModalType.Value);
                    }
                }
            });
        }
        #endregion

        #region Configure Tamper Protection
        private DelegateCommand<string> _configureTamperProtectionCommand;
        /// <summary>
        /// Unlike the other settings, this command has no licence check. It uses the private
        /// TamperProtectionLock, which asks for the password only when restricted access is on and
        /// the time lock is active.
        /// </summary>
        public DelegateCommand<string> ConfigureTamperProtectionCommand => _configureTamperProtectionCommand ?? (_configureTamperProtectionCommand = new DelegateCommand<string>(OnConfigureTamperProtectionCommand));

        
        private void OnConfigureTamperProtectionCommand(string automationId)
        {
            // Tamper Protection config is available regardless of free or premium
            if (!TamperProtectionLock())
            {
                _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.TamperProtection);
            }
            
        }
        #endregion

        private DelegateCommand<string> _premiumUpsellCommand;
        /// <summary>
        /// Opens the same upgrade modal, with the same parameters, as the licence checks in the
        /// configure commands.
        /// </summary>
        public DelegateCommand<string> PremiumUpsellCommand => _premiumUpsellCommand ?? (_premiumUpsellCommand = new DelegateCommand<string>(ExecutePremiumUpsellCommand));

        
        private DelegateCommand<string> _restoreDefaultSettingsCommand;
        /// <summary>
        /// The tamper lock check runs when the command is executed, so the password dialog shows
        /// only when the user asks for the restore, not whenever the command's state is queried.
        /// </summary>
        public DelegateCommand<string> RestoreDefaultSettingsCommand => _restoreDefaultSettingsCommand ?? (_restoreDefaultSettingsCommand = new DelegateCommand<string>(ExecuteRestoreDefaultSettingsCommand));

        private void ExecutePremiumUpsellCommand(string automationID)
        {
           
            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(SecondaryModalType.UpgradePremiumModal, new NavigationParameters
            {
                {"isPremiumFeature", true},
                {"navigationSource", _rootTelemetry }
            });
        }

        /// <summary>
        /// The tamper check comes first. A locked area returns before any confirmation appears, so
        /// a locked user never sees the reset prompt.
        /// </summary>
        private void ExecuteRestoreDefaultSettingsCommand(string automationId)
        {
            if (TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, TpCategoryBitmaskSettings))
            {
                return;
            }
            var dialogParameters = new DialogParameters
            {
                { "header", TranslationService.GetValue("ResetSettingsConfirmationTitle") },
                { "body", TranslationService.GetValue("ResetProtectionSettingsConfirmationContent")},
                { "buttonTextPrimary", TranslationService.GetValue("Confirm") },
                { "buttonTextSecondary", TranslationService.GetValue("Cancel") },
                { "buttonResultPrimary", ButtonResult.Yes },
                { "buttonResultSecondary", ButtonResult.Cancel },
                { "title", TranslationService.GetValue("ResetSettingsConfirmationTitle") },
                { "height", 230},
                { "width", 460},
                {"automationID", "dialogRestoreDefaultSettingsConfirmation"}
            };
            // The primary button returns Yes, not OK, and the callback checks for Yes to match.
            _dialogService.ShowDialog("SimpleDialog", dialogParameters, r =>
            {
                if (r.Result == ButtonResult.Yes)
                {
                    // The defaults are applied only when the licence has premium features. With
                    // any other result, confirming the dialog changes nothing.
                    if (_licenseService.HasPremiumFeatures)
                    {
                        // Premium
                        RestoreDefaultsForLicensed();
                    }
                    
                }
            });



        }
        #endregion



        public bool KeepAlive => false;


        /// <summary>
        /// Negates the OS facility's safe-mode check, so the value is true in a normal session and
        /// false in safe mode.
        /// </summary>
        public bool IsNotSafeMode => !_osFacilities.IsSafeMode();


        /// <summary>
        /// Returns an empty suffix for licensed users and "PremiumOnly" otherwise.
        /// </summary>
        public string AutomationIdAppendString
        {
            get
            {
                return IsUserLicensed ? "" : "PremiumOnly";
            }
        }

        /// <summary>
        /// Reads as off for unlicensed users even when the service has auto-clean on. Setting it
        /// writes auto-clean and the mass-unquarantine flag to the same value.
        /// </summary>
        public bool AutomaticallyQuarantineMalware
        {
            get => IsUserLicensed && _rtpService.AutoClean;

            set
            {
                _rtpService.AutoClean = value;
                _cleanService.EnableMassUnquarantine = value;

                // Only the dependent switch is raised here. The AutoCleanChanged handler also
                // raises both properties when the service reports the change.
                RaisePropertyChanged(nameof(AutomaticallyUnquarantineFalsePositive));
            }
        }

        /// <summary>
        /// This reads the clean service directly, with no licence check. Any write to auto-clean
        /// (setter, event, licence change, restore) overwrites it.
        /// </summary>
        public bool AutomaticallyUnquarantineFalsePositive
        {
            get => _cleanService.EnableMassUnquarantine;

            set
            {
                _cleanService.EnableMassUnquarantine = value;
            }
        }

        /// <summary>
        /// Brute-force blocking needs web protection. Turning it on while web protection reads as
        /// off first asks the user to turn web protection on as well.
        /// </summary>
        public bool BruteForceProtection
        {
            get => _mwacService.BFPSettings.IsBFPEnabled && IsUserLicensed;

            set
            {
                bool doIt = true;

                if (value == true && WebProtection == false)
                {
                    var dialogParameters = new DialogParameters
                    {
                        { "title", TranslationService.GetValue("TurnOnBruteForceProtection") },
                        { "header", TranslationService.GetValue("TurnOnBruteForceProtection") },
                        { "body", TranslationService.GetValue("TurnOnBruteForceProtectionDescription") },
                        { "buttonTextPrimary", TranslationService.GetValue("TurnOn") },
                        { "buttonTextSecondary", TranslationService.GetValue("Cancel") },
                        { "buttonResultPrimary", ButtonResult.OK },
                        { "buttonResultSecondary", ButtonResult.Cancel },
                        { "height", 160},
                        { "width", 460},
                        {"automationID", "dialogTurnOnBruteForceProtection"}
                    };

                    _dialogService.ShowDialog("SimpleDialog", dialogParameters, r =>
                    {
                        if (r.Result == ButtonResult.OK)
                        {
                            // This goes through the WebProtection setter, with its tamper check
                            // and status-based start, before brute-force is enabled.
                            WebProtection = true;
                            doIt = true;
                        }
                        else
                        {
                            doIt = false;
                        }
                    });
                }
                if (doIt == true)
                {
                    _mwacService.SetBFPEnabled(value);
                }
            }
        }

        /// <summary>
        /// The reverse rule of BruteForceProtection: turning web protection off while brute-force
        /// is on asks first, because brute-force is switched off with it.
        /// </summary>
        public bool WebProtection
        {
            get => IsUserLicensed && _mwacService.IsProtectionEnabled;

            set
            {
                bool doIt = true;
                bool turnOffBruteForceProtection = false;

                if (value == false && BruteForceProtection == true)
                {
                    var dialogParameters = new DialogParameters
                    {
                        { "title", TranslationService.GetValue("TurnOffWebProtection") },
                        { "header", TranslationService.GetValue("TurnOffWebProtection") },
                        { "body", TranslationService.GetValue("TurnOffWebProtectionDescription") },
                        { "buttonTextPrimary", TranslationService.GetValue("TurnOff") },
                        { "buttonTextSecondary", TranslationService.GetValue("Cancel") },
                        { "buttonResultPrimary", ButtonResult.OK },
                        { "buttonResultSecondary", ButtonResult.Cancel },
                        { "height", 160},
                        { "width", 460},
                        {"automationID", "dialogTurnOffWebProtection"}
                    };

                    // Confirming turns brute-force blocking off through its setter once the tamper
                    // check below has passed, before web protection is stopped. Cancelling leaves
                    // both unchanged.
                    _dialogService.ShowDialog("SimpleDialog", dialogParameters, r =>
                    {
                        if (r.Result == ButtonResult.OK)
                        {
                            turnOffBruteForceProtection = true;
                        }
                        else
                        {
                            doIt = false;
                        }
                    });
                }

                // The tamper lock is checked only after the user has answered the dialog. A locked
                // area therefore changes neither setting, even if the user confirmed.
                if (doIt == true && TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, TpCategoryBitmaskSettings) == false)
                {
                    if (turnOffBruteForceProtection)
                    {
                        // Runs the BruteForceProtection setter with false. No dialog is shown on
                        // that path, so it goes straight to SetBFPEnabled(false).
                        BruteForceProtection = false;
                    }
                    // For example, with value false and status Running, protection stops. With
                    // value true and status Misconfigured (which includes a service whose state is
                    // not Enabled), it starts. Any other pair changes nothing.
                    var status = WebProtectionStatus();
                    if (value == false && status == _MwacStatus.MWAC_Running)
                    {
                        this._mwacService.StopProtection();
                    }
                    else if (value == true && status == _MwacStatus.MWAC_Misconfigured)
                    {
                        this._mwacService.StartProtection();
                    }
                }
            }
        }

        /// <summary>
        /// Reads as off for unlicensed users. The setter follows the same lock-then-status pattern
        /// as web protection, using the real-time status wrapper.
        /// </summary>
        public bool MalwareProtection
        {
            get => IsUserLicensed && _rtpService.IsProtectionEnabled;

            set
            {
                if (TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, TpCategoryBitmaskSettings) == false)
                {
                    var status = RealTimeProtectionStatus();
                    if (value == false && status == _RTPStatus.RTP_Running)
                    {
                        this._rtpService.StopProtection();
                    }
                    else if (value == true && status == _RTPStatus.RTP_Misconfigured)
                    {
                        this._rtpService.StartProtection();
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as MalwareProtection, applied to the ransomware service and its status
        /// wrapper.
        /// </summary>
        public bool RansomwareProtection
        {
            get => IsUserLicensed && _arwService.IsProtectionEnabled;

            set
            {
                if (TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, TpCategoryBitmaskSettings) == false)
                {
                    var status = RansomwareProtectionStatus();
                    if (value == false && status == _ArwStatus.ARW_Running)
                    {
                        _arwService.StopProtection();
                    }
                    else if (value == true && status == _ArwStatus.ARW_Misconfigured)
                    {
                        _arwService.StartProtection();
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern, applied to the exploit service. Its state changes also re-sync the
        /// attachment option through OnProtectionStateChange.
        /// </summary>
        public bool ExploitProtection
        {
            get => IsUserLicensed && _aeService.IsProtectionEnabled;

            set
            {
                if (TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, TpCategoryBitmaskSettings) == false)
                {
                    var status = ExploitProtectionStatus();
                    if (value == false && status == _AeStatus.AE_Running)
                    {
                        _aeService.StopProtection();
                    }
                    else if (value == true && status == _AeStatus.AE_Misconfigured)
                    {
                        _aeService.StartProtection();
                    }
                }
            }
        }

        /// <summary>
        /// The option is stored as an int on the exploit service, and any non-zero value reads as
        /// on.
        /// </summary>
        public bool BlockPotentiallyMaliciousEmailAttachments
        {
            get => IsUserLicensed && ConvertToBool(_aeService.GetOption(_AeOptionName.AE_Option_Block_Untrusted_Attachments));

            set
            {
                if (TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, TpCategoryBitmaskSettings) == false)
                {
                    // The option is written only while exploit protection is on. Turning it on
                    // while exploit protection is off asks to turn protection on instead. Turning
                    // it off then does nothing.
                    if (ExploitProtection)
                    {
                        _aeService.SetOption(_AeOptionName.AE_Option_Block_Untrusted_Attachments, ConvertFromBool(value));
                    }
                    else
                    {
                        // Bypass automatically switch to main view
                        if (value == true)
                        {
                            // Passing default gives a null modal type, so confirming turns exploit
                            // protection on and opens no modal.
                            ShowTurnOnExploitProtectionDialog(default);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Maps 0 to false and any other value, such as 2, to true.
        /// </summary>
        private bool ConvertToBool(int value)
        {
            return value == 0 ? false : true;
        }
        /// <summary>
        /// Maps false to 0 and true to 1, the two values written back to the option.
        /// </summary>
        private int ConvertFromBool(bool value)
        {
            return value == false ? 0 : 1;
        }
        /// <summary>
        /// Reads the restricted-access flag. Turning it on only opens the tamper modal, where the
        /// setting is configured. Turning it off resets the whole tamper configuration.
        /// </summary>
        public bool TamperProtection
        {
            get => IsUserLicensed && _policiesService.RestrictAccess;

            set
            {
                if (!TamperProtectionLock())
                {
                    if (value)
                    {
                        _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.TamperProtection);
                    }
                    else
                    {
                        ResetTamperProtectionConfig();
                    }

                }
            }
        }

        #region Restore Default

        /// <summary>
        /// The property is raised here because the reset changes RestrictAccess without going
        /// through this page's setter.
        /// </summary>
        private void ResetTamperProtectionConfig()
        {
            TamperProtectionUtils.ResetTamperProtectionConfig(_policiesService);
            RaisePropertyChanged(nameof(TamperProtection));

        }

        /// <summary>
        /// Returns true only when restricted access is on, the time lock is active and the password
        /// dialog closes with anything but OK. In every other case the caller may go ahead.
        /// </summary>
        private bool TamperProtectionLock()
        {

            bool locked = false;
            if (_policiesService.RestrictAccess && TamperProtectionUtils.TimeLock())
            {
                _dialogService.ShowDialog("TamperProtectionPasswordDialog", null, result =>
                {
                    //When the tampered protected password dialog exits, result = Cancel means that access is still denied; result=OK means that the enter password is correct.
                    if (result.Result != ButtonResult.OK)
                    {
                        //Tamper Protected Locked
                        locked = true;
                    }
                });
            }
            return locked;
        }

        /// <summary>
        /// Starts each protection layer that is not already enabled, turns auto-clean and
        /// mass-unquarantine on, turns brute-force off and resets the tamper configuration. The
        /// service methods are called directly, so the per-setter dialogs and tamper checks are
        /// skipped.
        /// </summary>
        private void RestoreDefaultsForLicensed()
        {
            //Web Protection
            if (!_mwacService.IsProtectionEnabled)
            {
                _mwacService.StartProtection();
            }
            //Malware Protection
            if (!_rtpService.IsProtectionEnabled)
            {
                _rtpService.StartProtection();
            }
            //Ransomware Protection
            if (!_arwService.IsProtectionEnabled)
            {
                _arwService.StartProtection();
            }
            //Exploit Protection
            if (!_aeService.IsProtectionEnabled)
            {
                _aeService.StartProtection();
            }
            else
            {
                // The attachment option is set to 1 only in this branch, where exploit protection
                // was already enabled.
                _aeService.SetOption(_AeOptionName.AE_Option_Block_Untrusted_Attachments, ConvertFromBool(true));
            }

            _rtpService.AutoClean = true;
            _cleanService.EnableMassUnquarantine = true;
            RaisePropertyChanged(nameof(AutomaticallyUnquarantineFalsePositive));

            // The default for brute-force blocking is off, even though web protection is started
            // above.
            _mwacService.SetBFPEnabled(false);

            ResetTamperProtectionConfig();

        }
        #endregion


        /// <summary>
        /// Every protection getter is ANDed with this value, so an unlicensed user sees all of them
        /// as off, whatever the services report.
        /// </summary>
        public bool IsUserLicensed =>
            UiUtils.IsLicensedUser(_licenseService.LicenseStatePremium);


        /// <summary>
        /// true only if the tenant is using the Teams customization
        /// </summary>
        public bool IsTeams => _customizationService.GetCustomizations(CustomizableModule.Customization).Contains(CustomizationType.TeamsCustomizationGuid);
        


        /// <summary>
        /// The flag is synced first, so the getters raised below read the current value.
        /// BlockPotentiallyMaliciousEmailAttachments is not raised from here.
        /// </summary>
        private void OnLicenseStatePremiumChanged(_LicenseStateEnum license)
        {
            _cleanService.EnableMassUnquarantine = _rtpService.AutoClean;
            RaisePropertyChanged(nameof(IsUserLicensed));
            RaisePropertyChanged(nameof(WebProtection));
            RaisePropertyChanged(nameof(MalwareProtection));
            RaisePropertyChanged(nameof(RansomwareProtection));
            RaisePropertyChanged(nameof(ExploitProtection));
            RaisePropertyChanged(nameof(AutomaticallyQuarantineMalware));
            RaisePropertyChanged(nameof(AutomaticallyUnquarantineFalsePositive));
            RaisePropertyChanged(nameof(BruteForceProtection));
            RaisePropertyChanged(nameof(TamperProtection));
        }

        #region ProtectionStatus wrappers
        /// <summary>
        /// These wrappers report any state other than Enabled as Misconfigured. That way a setter
        /// asked to turn protection on will call StartProtection for a disabled service as well.
        /// </summary>
        private _MwacStatus WebProtectionStatus()
        {
            return _mwacService.ProtectionState == _MwacState.MWAC_Enabled ? _mwacService.ProtectionStatus : _MwacStatus.MWAC_Misconfigured;
        }

        private _RTPStatus RealTimeProtectionStatus()
        {
            return _rtpService.State == _RTPState.RTP_Enabled ? _rtpService.Status : _RTPStatus.RTP_Misconfigured;
        }

        private _ArwStatus RansomwareProtectionStatus()
        {
            return _arwService.ProtectionState == _ArwState.ARW_Enabled ? _arwService.ProtectionStatus : _ArwStatus.ARW_Misconfigured;
        }

        private _AeStatus ExploitProtectionStatus()
        {
            return _aeService.ProtectionState == _AeState.AE_Enabled ? _aeService.ProtectionStatus : _AeStatus.AE_Misconfigured;
        }
        #endregion

        /// <summary>
        /// Runs on every exploit protection state change. It copies the attachment option
        /// from ExploitProtection, which is also false when the user is unlicensed. So stopping
        /// protection, or losing the licence, clears the option, and starting it sets the option
        /// on.
        /// </summary>
        private void OnProtectionStateChange()
        {
            this._aeService.SetOption(_AeOptionName.AE_Option_Block_Untrusted_Attachments, ConvertFromBool(this.ExploitProtection));
            RaisePropertyChanged(nameof(ExploitProtection));
        }

        /// <summary>
        /// Only the email attachment option is shown on this page, so changes to other options are
        /// ignored.
        /// </summary>
        private void OnOptionChanged(_AeOptionName option, int value)
        {
            if (option == _AeOptionName.AE_Option_Block_Untrusted_Attachments)
            {

                RaisePropertyChanged(nameof(BlockPotentiallyMaliciousEmailAttachments));

            }
        }
    }
}
