using PelvaZo.Core;
using PelvaZo.Core.Enums;
using PelvaZo.Core.Events;
using PelvaZo.Core.Extensions;
using PelvaZo.Core.Interfaces;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using PelvaZo.UICommon;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security;
using LogLevel = Draberia.Protection.Interop._SCLogLevel;
using LicenseState = Draberia.Protection.Interop._LicenseStateEnum;
using SecondaryModalType = PelvaZo.Enums.Enums.SecondaryModalType;

namespace PelvaZo.ViewModels
{
    public class GeneralSettingsViewModel : BindableBase, INavigationAware, IDataErrorInfo, IRegionMemberLifetime
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;
        private readonly IMBSettings _mbSettings;
        private readonly ILicenseService _licenseService;
        private readonly IPoliciesService _policiesService;
        private readonly IMBAMService _solsalixService;
        private readonly ISPService _spService;
        private readonly IRTPService _rtpService;
        private readonly ITelemetryService _telemetryService;
        private readonly ICloudService _cloudService;
        private readonly IUpdateService _updateService;
        private readonly IDialogService _dialogService;
        private readonly IOSFacilities _osFacilities;
        private readonly ICustomizationService _customizationService;
        private readonly IThemeService _themeService;
        private readonly string _rootTelemetry = "Settings.pageGeneral";
        private readonly int _minMinutes = 15;
        private readonly int _maxHours = 23;
        private readonly int _maxDays = 14;
        private readonly int _minutesInHour = 60;
        private readonly int _minutesInDay = 1440;
        private readonly int _defaultDelayStartInterval = 15;
        private DelegateCommand<string> _checkForUpdatesCommand;
        private DelegateCommand<string> _viewPrivacyPolicyCommand;
        private DelegateCommand<string> _premiumUpsellCommand;
        private DelegateCommand<string> _restoreDefaultSettingsCommand;
        private List<string> _languages;
        private Dictionary<string, string> _languagesDictionary;
        private string _language;
        private int[] _updateCheckIntervals;
        private string _proxyServer;
        private string _proxyPort;
        private string _proxyUsername;
        private SecureString _proxyPassword;

        public GeneralSettingsViewModel(IEventAggregator eventAggregator,
            IRegionManager regionManager,
            IMBSettings mbSettings,
            ILicenseService licenseService,
            IUpdateService updateService,
            IPoliciesService policiesService,
            IMBAMService solsalixService,
            ISPService spService,
            IRTPService rtpService,
            ITelemetryService telemetryService,
            ICloudService cloudService,
            IDialogService dialogService,
            IOSFacilities osFacilities,
            ICustomizationService customizationService,
            IThemeService themeService)
        {
            _eventAggregator = eventAggregator;
            _regionManager = regionManager;
            _mbSettings = mbSettings;
            _licenseService = licenseService;
            _updateService = updateService;
            _policiesService = policiesService;
            _solsalixService = solsalixService;
            _spService = spService;
            _rtpService = rtpService;
            _telemetryService = telemetryService;
            _cloudService = cloudService;
            _dialogService = dialogService;
            _osFacilities = osFacilities;
            _customizationService = customizationService;
            _themeService = themeService;

            _licenseService.LicenseStatePremiumChanged += OnLicenseStatePremiumChanged;

            // update settings if changes in background
            _updateService.AutoUpdateSdkCtlrChanged += _ => RaisePropertyChanged(nameof(AutoApplyUpdates));
            // These handlers keep the page in sync when the services change values outside this
            // view, for example after a reset or an external change.
            _updateService.AutoUpdateDbClsChanged += _ => RaisePropertyChanged(nameof(UpdateThreatIntelligence));
            _updateService.UpdateCheckIntervalChanged += OnUpdateCheckIntervalChanged;
            _updateService.BetaChannelUpdatesChanged += _ => RaisePropertyChanged(nameof(BetaUpdates));
            _policiesService.NotifyWhenFullUpdatesAvailableChanged += _ => RaisePropertyChanged(nameof(NotifyNewVersion));
            _policiesService.AutoStartServiceChanged += _ => RaisePropertyChanged(nameof(AutoStartService));
            _policiesService.UseProxyServerChanged += _ => RaisePropertyChanged(nameof(UseProxyServer));
            _policiesService.ProxyNeedAuthChanged += _ => RaisePropertyChanged(nameof(UseProxyAuthentication));
            _solsalixService.DelayedStartChanged += _ => RaisePropertyChanged(nameof(DelayedStart));
            // The index is derived from DelayInterval, so a change of interval made elsewhere
            // moves the selected combo entry.
            _solsalixService.DelayIntervalChanged += _ => RaisePropertyChanged(nameof(DelayStartIndex));
            _solsalixService.LogLevelChanged += _ => RaisePropertyChanged(nameof(EnhancedLogging));
            _spService.SPProtectionStateChanged += () => RaisePropertyChanged(nameof(SelfProtection));
            _spService.SPStartModeChanged += () => RaisePropertyChanged(nameof(SelfProtectionEarlyStart));
            _rtpService.WACIntegrationChanged += _ => RaisePropertyChanged(nameof(WindowsSecurityCenterIntegration));
            _telemetryService.AllowDataCollectionChanged += _ => RaisePropertyChanged(nameof(AllowDataCollection));
            // Both services raise the same property because its getter combines the two settings.
            _cloudService.AllowDataCollectionChanged += _ => RaisePropertyChanged(nameof(AllowDataCollection));

            // update check period
            SetUpdateCheckIntervals(_updateService.UpdateCheckInterval);

            // delayed start interval
            DelayStartIntervals = Enumerable.Range(1, 12).Select(i => $"{i * _defaultDelayStartInterval} {TranslationService.GetValue("Seconds")}").ToArray();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // these proxy settings will not be stored on db but on memory until apply button is clicked
            _proxyServer = _policiesService.ProxyServer;
            // The port is kept as text so the validation indexer can reject input that is not
            // numeric or out of range before anything is stored.
            _proxyPort = _policiesService.ProxyPort.ToString();
            _proxyUsername = _policiesService.ProxyUserName;
            // The stored password is converted to a SecureString for the password box binding.
            _proxyPassword = _policiesService.ProxyPassword.ToSecureString();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // no changes needed
        }

        /// <summary>
        /// This region should not stay in memory
        /// </summary>
        public bool KeepAlive => false;

        #region Commands

        /// <summary>
        /// Check for Updates command
        /// </summary>
        public DelegateCommand<string> CheckForUpdatesCommand { get { return _checkForUpdatesCommand ?? (_checkForUpdatesCommand = new DelegateCommand<string>(ExecuteCheckForUpdatesCommand)); } }

        /// <summary>
        /// View Privacy Policy command
        /// </summary>
        public DelegateCommand<string> ViewPrivacyPolicyCommand { get { return _viewPrivacyPolicyCommand ?? (_viewPrivacyPolicyCommand = new DelegateCommand<string>(ExecuteViewPrivacyPolicyCommand)); } }

        /// <summary>
        /// Premium upsell command
        /// </summary>
        public DelegateCommand<string> PremiumUpsellCommand { get { return _premiumUpsellCommand ?? (_premiumUpsellCommand = new DelegateCommand<string>(ExecutePremiumUpsellCommand)); } }

        /// <summary>
        /// Restore Default Settings Command
        /// </summary>
        public DelegateCommand<string> RestoreDefaultSettingsCommand { get { return _restoreDefaultSettingsCommand ?? (_restoreDefaultSettingsCommand = new DelegateCommand<string>(ExecuteRestoreDefaultSettingsCommand)); } }

        #endregion Commands

        #region Properties

        /// <summary>
        /// Automation helper property
        /// </summary>
        public string AutomationIdAppendString => IsUserLicensed ? "" : "PremiumOnly";

        /// <summary>
        /// Control for the premium settings
        /// </summary>
        public bool IsUserLicensed
        {
            get => UiUtils.IsLicensedUser(_licenseService.LicenseStatePremium);
        }

        /// <summary>
        /// Control for the Teams settings visibility
        /// </summary>
        public bool IsTeams => _customizationService.GetCustomizations(CustomizableModule.ManageLicense).Contains(CustomizationType.Teams);

        /// <summary>
        /// Control for the Threat intelligence
        /// </summary>
        public bool UpdateThreatIntelligence
        {
            // Premium-gated getters report false for unlicensed users whatever is stored. For that
            // reason OnLicenseStatePremiumChanged re-raises them.
            get => _updateService.AutoUpdateDbCls && IsUserLicensed;
            set => _updateService.AutoUpdateDbCls = value;
        }

        /// <summary>
        /// Control for the update check interval value
        /// </summary>
        public int[] UpdateCheckIntervals
        {
            get => _updateCheckIntervals;
            set => SetProperty(ref _updateCheckIntervals, value);
        }

        /// <summary>
        /// Control for the update check interval value
        /// </summary>
        public int UpdateCheckInterval
        {
            get
            {
                // This is the number shown in the unit chosen by UpdateCheckPeriodIndex. Integer
                // division drops any remainder. For example, 90 minutes shows as 1 (hour), 2880
                // minutes shows as 2 (days) and 45 minutes shows as 45.
                var ts = (int)_updateService.UpdateCheckInterval;
                return ts >= _minutesInHour
                    ? ts >= _minutesInDay
                        ? ts / _minutesInDay
                        : ts / _minutesInHour
                    : ts;
            }
            set => SetUpdateCheckInterval(value, UpdateCheckPeriodIndex);
        }

        /// <summary>
        /// Control for the update check period value index
        /// </summary>
        public int UpdateCheckPeriodIndex
        {
            get
            {
                // Index 0 means minutes, 1 means hours and 2 means days. The thresholds of 60 and
                // 1440 minutes are the same ones SetUpdateCheckIntervals uses, so the displayed
                // value always falls inside the list offered for that unit.
                var ts = (int)_updateService.UpdateCheckInterval;
                return ts >= _minutesInHour
                    ? ts >= _minutesInDay
                        ? 2
                        : 1
                    : 0;
            }
            set
            {
                switch (value)
                {
                    // Changing the unit resets the interval to the smallest value that unit
                    // offers: 15 minutes, 1 hour or 1 day. Values outside 0 to 2 are ignored.
                    case 0: SetUpdateCheckInterval(_minMinutes, value); break;
                    case 1: SetUpdateCheckInterval(1, value); break;
                    case 2: SetUpdateCheckInterval(1, value); break;
                }
            }
        }

        /// <summary>
        /// Control for the Auto apply updates
        /// </summary>
        public bool AutoApplyUpdates
        {
            get => _updateService.AutoUpdateSdkCtlr;
            set => _updateService.AutoUpdateSdkCtlr = value;
        }

        /// <summary>
        /// Control for the New version notification
        /// </summary>
        public bool NotifyNewVersion
        {
            get => _policiesService.NotifyWhenFullUpdatesAvailable;
            set => _policiesService.NotifyWhenFullUpdatesAvailable = value;
        }

        /// <summary>
        /// Control for the Scan scheduling start up option
        /// </summary>
        public bool AutoStartService
        {
            get => _policiesService.AutoStartService;
            set => _policiesService.AutoStartService = value;
        }

        /// <summary>
        /// Control for the Delayed start
        /// </summary>
        public bool DelayedStart
        {
            get => _solsalixService.DelayedStart && IsUserLicensed;
            set => _solsalixService.DelayedStart = value;
        }

        /// <summary>
        /// Control for the Delayed start interval value
        /// </summary>
        public int DelayStartIndex
        {
            // DelayInterval is kept in milliseconds, and each list entry is 15 seconds apart,
            // starting at 15. For example, 45000 ms / 1000 = 45 s, 45 / 15 = 3, and 3 - 1 gives
            // index 2, which is the "45 Seconds" entry.
            get => _solsalixService.DelayInterval / 1000 / _defaultDelayStartInterval - 1;
            set => SetDelayStartInterval(value);
        }

        /// <summary>
        /// Control for the Delayed start interval values
        /// </summary>
        public string[] DelayStartIntervals { get; set; }

        /// <summary>
        /// Control for the Self Protection
        /// </summary>
        public bool SelfProtection
        {
            get => _spService.ProtectionState == Draberia.Protection.Interop._SProtState.SPROT_ENABLED && IsUserLicensed;
            set => SetSelfProtection(value);
        }

        /// <summary>
        /// Control for the Self Protection's Early Start
        /// </summary>
        public bool SelfProtectionEarlyStart
        {
            get => _spService.StartMode == Draberia.Protection.Interop._SpStartMode.SP_START_EARLY && IsUserLicensed;
            set => SetSelfProtectionEarlyStart(value);
        }

        /// <summary>
        /// Control for the Windows Security Center Integration
        /// </summary>
        public bool WindowsSecurityCenterIntegration
        {
            get => _rtpService.WacIntegration == Draberia.Protection.Interop._WACIntegrationSetting.WACI_ENABLED && IsUserLicensed;
            set => SetWindowsSecurityCenterIntegration(value);
        }

        /// <summary>
        /// Control that determine if Use system theme visiblity
        /// </summary>
        public bool UseSystemThemeVisible => _osFacilities.IsWindows10OrHigher();

        /// <summary>
        /// Control for the Display theme
        /// </summary>
        public SettingsDisplayTheme DisplayTheme
        {
            get => _themeService.SettingsDisplayTheme;
            set => SetDisplayThemeSettings(value);
        }

        /// <summary>
        /// Control for the Classic dashboard enabled
        /// </summary>
        public bool ClassicDashboardEnabled
        {
            get => _mbSettings.GetModel<ApplicationSettings>().ClassicDashboard;
            set => SetClassicDashboard(value);
        }

        /// <summary>
        /// Control for the Languages Combo
        /// </summary>
        public List<string> Languages
        {
            get
            {
                if (_languages == null)
                {
                    GenerateLanguageList();
                }
                return _languages;
            }
        }

        /// <summary>
        /// Control for the Language Combo
        /// </summary>
        public string Language
        {
            get
            {
                if (_language == null)
                {
                    // get the current value
                    _language = _policiesService.DisplayLanguage ?? "en-US";
                    // get the item key
                    var key = _languagesDictionary.FirstOrDefault(x => x.Value.Contains(_language)).Key;
                    _language = key ?? "English";
                }
                return _language;
            }
            set
            {
                // The field is updated first so the combo shows the choice. SetLanguageSettings
                // ignores names that are not dictionary keys.
                SetProperty(ref _language, value);
                SetLanguageSettings(value);
            }
        }

        /// <summary>
        /// Control for the Enhanced logging
        /// </summary>
        public bool EnhancedLogging
        {
            // Any level above INFO counts as enhanced. The setter only ever writes DEBUG or INFO.
            get => _solsalixService.LogLevel > LogLevel.SC_LOG_LEVEL_INFO;
            set => SetEnhancedLogging(value);
        }

        /// <summary>
        /// Control for the Beta Updates
        /// </summary>
        public bool BetaUpdates
        {
            get => _updateService.BetaChannelUpdates && IsUserLicensed;
            set
            {
                // ask for confirmation when enabling beta updates
                if (value)
                {
                    // Enabling waits for confirmation, and the service is written only when the
                    // user presses OK. The checkbox is refreshed once the dialog closes, so a
                    // cancelled or refused change unchecks it. Disabling applies at once, without
                    // asking.
                    var parameters = new DialogParameters
                    {
                        { "title", TranslationService.GetValue("EnableBetaUpdatesTitle") },
                        { "header", TranslationService.GetValue("EnableBetaUpdatesTitle") },
                        { "body", TranslationService.GetValue("EnableBetaUpdatesDescription") },
                        { "buttonTextPrimary", TranslationService.GetValue("EnableBetaUpdates") },
                        { "buttonTextSecondary", TranslationService.GetValue("Cancel") },
                        { "buttonResultPrimary", ButtonResult.OK },
                        { "buttonResultSecondary", ButtonResult.Cancel },
                        { "height", 380 },
                        { "width", 600 },
                        { "automationID", "dialogEnableBetaUpdates" }
                    };
                    _dialogService.ShowDialog("SimpleDialog", parameters, result =>
                    {
                        if (result.Result == ButtonResult.OK)
                        {
                            _updateService.BetaChannelUpdates = true;
                        }
                        RaisePropertyChanged(nameof(BetaUpdates));
                    });
                }
                else
                {
                    _updateService.BetaChannelUpdates = false;
                }
            }
        }

        /// <summary>
        /// Control for the Allow data collection
        /// </summary>
        public bool AllowDataCollection
        {
            // This is on only when both the telemetry and cloud settings are on. The setter always
            // writes both to the same value.
            get => _telemetryService.AllowDataCollection && _cloudService.AllowDataCollection;
            set => SetAllowDataCollection(value);
        }

        /// <summary>
        /// Used Proxy server
        /// </summary>
        public bool UseProxyServer
        {
            get => _policiesService.UseProxyServer;
            set => _policiesService.UseProxyServer = value;
        }

        /// <summary>
        /// The Proxy server address
        /// </summary>
        public string ProxyServer
        {
            get => _proxyServer;
            set
            {
                // The server value is written through to policies as soon as it is typed. The
                // port, by contrast, is written only after it passes validation.
                SetProperty(ref _proxyServer, value);
                _policiesService.ProxyServer = value;
            }
        }

        /// <summary>
        /// The Proxy server port
        /// </summary>
        public string ProxyPort
        {
            get => _proxyPort;
            set => SetProperty(ref _proxyPort, value);
        }

        /// <summary>
        /// Use proxy authentication information
        /// </summary>
        public bool UseProxyAuthentication
        {
            get => _policiesService.ProxyNeedAuth;
            set => _policiesService.ProxyNeedAuth = value;
        }

        /// <summary>
        /// The Proxy username
        /// </summary>
        public string ProxyUsername
        {
            get => _proxyUsername;
            set
            {
                SetProperty(ref _proxyUsername, value);
                // Like the server, the username is written through to policies on every change.
                _policiesService.ProxyUserName = value;
            }
        }

        /// <summary>
        /// The Proxy password
        /// </summary>
        public SecureString ProxyPassword
        {
            get => _proxyPassword;
            set
            {
                SetProperty(ref _proxyPassword, value);
                // Policies keep the password as plain text, so it is converted back before it is
                // stored.
                _policiesService.ProxyPassword = value.ToUnsecureString();
            }
        }
        #endregion Properties

        #region DataError

        public string Error => null;

        public string this[string propertyName]
        {
            get
            {
                if (propertyName == nameof(ProxyPort))
                {
                    // WPF validation calls this indexer when the port text changes. The port
                    // reaches the policies service only if it passes IsValidPort and also parses
                    // as uint. Until then it stays only in the in-memory string.
                    if (ProxyPort.IsValidPort())
                    {
                        if (uint.TryParse(ProxyPort, out var port))
                        {
                            _policiesService.ProxyPort = port;
                        }
                    }
                    else
                    {
                        return TranslationService.GetValue("InvalidPort");
                    }
                }
                return null;
            }
        }
        #endregion DataError

        #region EventListener

        private void OnLicenseStatePremiumChanged(LicenseState _)
        {
            // These are the properties whose getters include IsUserLicensed, so each must be
            // re-evaluated when the license state changes.
            RaisePropertyChanged(nameof(IsUserLicensed));
            RaisePropertyChanged(nameof(UpdateThreatIntelligence));
            RaisePropertyChanged(nameof(DelayedStart));
            RaisePropertyChanged(nameof(SelfProtection));
            RaisePropertyChanged(nameof(SelfProtectionEarlyStart));
            RaisePropertyChanged(nameof(WindowsSecurityCenterIntegration));
            RaisePropertyChanged(nameof(BetaUpdates));
        }
        #endregion EventListener

        /// <summary>
        /// The list is rebuilt before the value and index are raised, so the combo already holds
        /// the new items when it rebinds to the selection.
        /// </summary>
        private void OnUpdateCheckIntervalChanged(uint minutes)
        {
            SetUpdateCheckIntervals(minutes);
            RaisePropertyChanged(nameof(UpdateCheckInterval));
            RaisePropertyChanged(nameof(UpdateCheckPeriodIndex));
        }

        private int[] GetUpdateCheckIntervals(SettingsEnums.UpdateCheckPeriod value)
        {
            // Hours offer 1 to 23 and days offer 1 to 14. Minutes offer 15 to 59, which is 45
            // values starting at 15.
            return value switch
            {
                SettingsEnums.UpdateCheckPeriod.Hours => Enumerable.Range(1, _maxHours).ToArray(),
                SettingsEnums.UpdateCheckPeriod.Days => Enumerable.Range(1, _maxDays).ToArray(),
                _ => Enumerable.Range(_minMinutes, _minutesInHour - _minMinutes).ToArray(),
            };
        }

        #region Commands execution

        /// <summary>
        /// Check for Updates command
        /// </summary>
        /// <param name="automationID">The ID to be used for automation</param>
        private void ExecuteCheckForUpdatesCommand(string automationID)
        {
            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(SecondaryModalType.CheckForUpdates, null);
        }

        /// <summary>
        /// View Privacy Policy command
        /// </summary>
        /// <param name="automationID">The ID to be used for automation</param>
        private void ExecuteViewPrivacyPolicyCommand(string automationID)
        {
            _osFacilities.OpenUrl(new Uri(@"https://links.vendor.example/support/privacy_policy"));
        }

        /// <summary>
        /// Premium upsell command
        /// </summary>
        /// <param name="automationID">The ID to be used for automation</param>
        private void ExecutePremiumUpsellCommand(string automationID)
        {
            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(SecondaryModalType.PurchaseOnlineLicense, new NavigationParameters { { "isPremiumFeature", true }, { "navigationSource", _rootTelemetry } });
        }

        /// <summary>
        /// Restore Default Settings Command
        /// </summary>
        /// <param name="automationId">The ID to be used for automation</param>
        private void ExecuteRestoreDefaultSettingsCommand(string automationId)
        {
            // The tamper lock is checked here rather than in CanExecute, so the password dialog
            // shows only when the user asks for the restore.
            if (TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)TamperProtectionArea.Preferences))
            {
                return;
            }
            var parameters = new DialogParameters
                {
                    { "header", TranslationService.GetValue("ResetSettingsConfirmationTitle") },
                    { "body", TranslationService.GetValue("ResetGeneralSettingsConfirmationContent") },
                    { "buttonTextPrimary", TranslationService.GetValue("Confirm") },
                    { "buttonTextSecondary", TranslationService.GetValue("Cancel") },
                    { "buttonResultPrimary", ButtonResult.Yes },
                    { "buttonResultSecondary", ButtonResult.Cancel },
                    { "title", TranslationService.GetValue("ResetSettingsConfirmationTitle") },
                    { "height", 230 },
                    { "width", 460 },
                    { "automationID", "dialogRestoreDefaultSettingsConfirmation" }
                };
            _dialogService.ShowDialog("SimpleDialog", parameters, result =>
            {
                if (result.Result == ButtonResult.Yes)
                {
                    // HasPremiumFeatures decides which defaults apply. The free set leaves the
                    // premium-only settings untouched.
                    if (_licenseService.HasPremiumFeatures)
                    {
                        RestoreDefaultsForLicensed();
                    }
                    else
                    {
                        RestoreDefaultsForFree();
                    }
                }
            });
        }
        #endregion Commands execution

        #region Set Value Methods

        /// <summary>
        /// Restore Defaults default settings for free users
        /// </summary>
        private void RestoreDefaultsForFree()
        {
            _updateService.AutoUpdateSdkCtlr = true;
            _policiesService.AutoStartService = true;
            SetClassicDashboard(false);
            // The classic dashboard and theme setters raise no change notification of their own,
            // so the view is refreshed explicitly.
            RaisePropertyChanged(nameof(ClassicDashboardEnabled));
            SetDisplayThemeSettings(SettingsDisplayTheme.SystemTheme);
            RaisePropertyChanged(nameof(DisplayTheme));
            // English is the first entry inserted in GenerateLanguageList, so it is used as the
            // default. The field is set directly, and the change is raised by hand afterwards.
            _language = _languagesDictionary.First().Key;
            SetLanguageSettings(_language);
            RaisePropertyChanged(nameof(Language));
            SetEnhancedLogging(false);
            _policiesService.UseProxyServer = false;
            SetAllowDataCollection(true);
        }
        /// <summary>
        /// Restore Defaults default settings for licensed users
        /// </summary>
        private void RestoreDefaultsForLicensed()
        {
            _updateService.AutoUpdateDbCls = true;
            // Period 1 is hours, so this sets the check interval to 60 minutes.
            SetUpdateCheckInterval(1, 1);
            _updateService.AutoUpdateSdkCtlr = true;
            _policiesService.AutoStartService = true;
            _solsalixService.DelayedStart = false;
            // With no arguments, these calls apply their defaults. The delay is index 0 (15 s),
            // self-protection is turned on, early start is set to normal and security-center
            // integration is turned on.
            SetDelayStartInterval();
            SetSelfProtection();
            SetSelfProtectionEarlyStart();
            SetWindowsSecurityCenterIntegration();
            SetClassicDashboard(false);
            RaisePropertyChanged(nameof(ClassicDashboardEnabled));
            SetDisplayThemeSettings(SettingsDisplayTheme.SystemTheme);
            RaisePropertyChanged(nameof(DisplayTheme));
            _language = _languagesDictionary.First().Key;
            SetLanguageSettings(_language);
            RaisePropertyChanged(nameof(Language));
            SetEnhancedLogging(false);
            // Beta updates are switched off directly, which skips the confirmation dialog the
            // property setter shows.
            _updateService.BetaChannelUpdates = false;
            _policiesService.UseProxyServer = false;
            SetAllowDataCollection(true);
        }

        /// <summary>
        /// Sets the update check interval
        /// </summary>
        /// <param name="interval">Value to set</param>
        /// <param name="period">Value index of the period to be used</param>
        private void SetUpdateCheckInterval(int interval, int period)
        {
            // If the period index is outside 0 to 2, the interval falls back to 15 minutes. For
            // example, interval 3 with period 2 gives 3 * 1440 = 4320 minutes.
            var minutes = _minMinutes;
            switch (period)
            {
                case 0: minutes = interval; break;
                case 1: minutes = interval * _minutesInHour; break;
                case 2: minutes = interval * _minutesInDay; break;
            }

            _updateService.UpdateCheckInterval = (uint)minutes;
        }

        /// <summary>
        /// Sets the update interval options
        /// </summary>
        /// <param name="minutes">The minutes to base on</param>
        private void SetUpdateCheckIntervals(uint minutes)
        {
            // The list is chosen from the stored minutes using the same bounds as
            // UpdateCheckPeriodIndex. For example, 120 minutes selects the hours list, 1 to 23.
            UpdateCheckIntervals = minutes < _minutesInHour
                ? GetUpdateCheckIntervals(SettingsEnums.UpdateCheckPeriod.Minutes)
                : minutes < _minutesInDay
                    ? GetUpdateCheckIntervals(SettingsEnums.UpdateCheckPeriod.Hours)
                    : GetUpdateCheckIntervals(SettingsEnums.UpdateCheckPeriod.Days);
        }

        /// <summary>
        /// Sets the delayed start interval
        /// </summary>
        /// <param name="index">The index of the selected value from the interval list</param>
        private void SetDelayStartInterval(int index = 0)
        {
            // This is the inverse of the DelayStartIndex getter. For example, index 2 gives (2 +
            // 1) * 15 * 1000 = 45000 ms. The default index 0 gives 15000 ms, which is the first
            // entry in the list.
            _solsalixService.DelayInterval = (index + 1) * _defaultDelayStartInterval * 1000;
        }

        /// <summary>
        /// Sets the Self Protection state
        /// </summary>
        /// <param name="enabled">The new value</param>
        private void SetSelfProtection(bool enabled = true)
        {
            if (enabled)
            {
                _spService.EnableProtection();
            }
            else
            {
                _spService.DisableProtection();
            }
        }

        /// <summary>
        /// Sets the Self Protection's Early Start state
        /// </summary>
        /// <param name="enabled">The new value</param>
        private void SetSelfProtectionEarlyStart(bool enabled = false)
        {
            // Any value other than early start is stored as normal start.
            _spService.SetStartMode(enabled
                ? Draberia.Protection.Interop._SpStartMode.SP_START_EARLY
                : Draberia.Protection.Interop._SpStartMode.SP_START_NORMAL);
        }

        /// <summary>
        /// Sets the Windows Security Center Integration state
        /// </summary>
        /// <param name="enabled">The new value</param>
        private void SetWindowsSecurityCenterIntegration(bool enabled = true)
        {
            _rtpService.WacIntegration = enabled
                ? Draberia.Protection.Interop._WACIntegrationSetting.WACI_ENABLED
                : Draberia.Protection.Interop._WACIntegrationSetting.WACI_DISABLED;
        }

        /// <summary>
        /// Sets the Display Theme
        /// </summary>
        /// <param name="value">The theme to set</param>
        private void SetDisplayThemeSettings(SettingsDisplayTheme value)
        {
            _themeService.SettingsDisplayTheme = value;
            // Theme is read after SettingsDisplayTheme is assigned, so subscribers receive the
            // theme that was just resolved, for example the system theme.
            _eventAggregator.GetEvent<ThemeChanged>().Publish(_themeService.Theme);
        }

        /// <summary>
        /// Sets the Language
        /// </summary>
        /// <param name="languageCode">The Language code to set</param>
        private bool SetLanguageSettings(string languageCode)
        {
            if (!_languagesDictionary.ContainsKey(languageCode))
            {
                return false;
            }
            // This applies the language to the running UI and also persists it in policies.
            TranslationService.LanguageCode = _languagesDictionary[languageCode];
            _policiesService.DisplayLanguage = _languagesDictionary[languageCode];
            return true;
        }

        /// <summary>
        /// Sets the Allow data collection status
        /// </summary>
        /// <param name="enabled">The new value</param>
        private void SetAllowDataCollection(bool enabled = true)
        {
            // both telemetry and cloud single settings
            _telemetryService.AllowDataCollection = enabled;
            // Data collection is kept as two separate settings, and both are set together so the
            // combined getter reflects the new value.
            _cloudService.AllowDataCollection = enabled;
        }

        /// <summary>
        /// Sets the Log Level between Enhanced logging and Standard
        /// </summary>
        /// <param name="enabled">The new value</param>
        private void SetEnhancedLogging(bool enabled = false)
        {
            _solsalixService.LogLevel = enabled
                ? LogLevel.SC_LOG_LEVEL_DEBUG
                : LogLevel.SC_LOG_LEVEL_INFO;
        }

        /// <summary>
        /// Set the Classic dashboard settings
        /// </summary>
        /// <param name="enabled">The new value on/off</param>
        private void SetClassicDashboard(bool enabled = false)
        {
            // This updates only the ClassicDashboard field of the stored ApplicationSettings
            // model.
            _mbSettings.AddOrUpdate<ApplicationSettings>(m => m.ClassicDashboard = enabled);
        }

        /// <summary>
        /// Generates the contents of the Languages Combo Box.
        /// </summary>
        private void GenerateLanguageList()
        {
            _languages = new List<string>();
            _languagesDictionary = new Dictionary<string, string>
            {
                { "English", "en-US" }
            };
            foreach (var langFile in TranslationService.GetAvailableTranslationFiles())
            {
                var title = TranslationService.GetLanguageName(langFile);
                // The code is the extension that is left once the final extension is removed. For
                // example, "strings.de-DE.xml" gives "de-DE".
                var code = Path.GetExtension(Path.GetFileNameWithoutExtension(langFile)).Replace(".", "");
                // Filter duplicates
                if (!string.IsNullOrWhiteSpace(title) && !_languagesDictionary.ContainsKey(title))
                {
                    _languagesDictionary.Add(title, code);
                }
            }
            // English always comes first, and the remaining languages are ordered by code, not by
            // display name.
            _languages = _languagesDictionary.OrderBy(x => x.Value != "en-US")
                                        .ThenBy(x => x.Value)
                                        .Select(x => x.Key)
                                        .ToList();
        }
        #endregion Set Value Methods
    }
}
