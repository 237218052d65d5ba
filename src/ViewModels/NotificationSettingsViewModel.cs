/*
 * View model behind a notification settings page. Most bindable properties pass straight through
 * to one of three stores: the settings store _mbSettings, the policies service, or the RTP
 * service. The RTP service holds play mode and its app list. The page listens to service events
 * and the event aggregator only between OnNavigatedTo and OnNavigatedFrom, and those handlers
 * raise change notifications for the affected properties. The scan-new-downloads state is kept
 * locally and pushed out as ScanNewDownloadsSettingsChangedEvent. Restoring defaults first passes
 * a tamper-protection check and a confirmation dialog, then applies separate sets of defaults for
 * licensed and free users.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draberia.Protection.Interop;
using Microsoft.Extensions.Logging;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using PelvaZo.Core.Events;
using PelvaZo.Core.Interfaces;
using PelvaZo.Enums;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.UICommon;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace PelvaZo.ViewModels
{
    /// <summary>
    /// Prism region member: with KeepAlive false, the region drops this instance when the page is
    /// left. The next visit builds a fresh one and runs the constructor again.
    /// </summary>
    public class NotificationSettingsViewModel : BindableBase, INavigationAware, IRegionMemberLifetime
    {
        private readonly ILicenseService _licenseService;
        private readonly IMBSettings _mbSettings;
        private readonly IPoliciesService _policiesService;
        private readonly IRTPService _rtpService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogService _dialogService;
        private readonly ISettingsOverrideService _settingsOverrideService;
        private readonly INotificationsSettingsService _notificationsSettingsService;
        private readonly ICustomizationService _customizationService;
        private readonly IOSFacilities _osFacilities;
        private readonly IEnvironmentService _environmentService;
        private readonly IAmplitudeService _amplitudeService;
        private readonly ILogger<NotificationSettingsViewModel> _logger;
        private DelegateCommand _configureCommand;
        private DelegateCommand<string> _premiumUpsellCommand;
        private DelegateCommand _scanNewDownloadsOptionChangedCommand;
        private DelegateCommand<string> _restoreDefaultSettingsCommand;
        private DelegateCommand<string> _manageAlertsCommand;
        /// <summary>
        /// Cached number of play mode apps, adjusted by the add, remove and clear handlers rather
        /// than re-read from the service.
        /// </summary>
        private int _playModeCount;
        /// <summary>
        /// Backing field for EnableScanNewDownloads. Internal code writes it directly when it must
        /// not trigger the publish that the public setter performs.
        /// </summary>
        private bool _enableScanNewDownloads;
        private bool _showScanNewDownloads;
        private Tuple<string, TimeSpan> _selectedScanNewDownloadsOption;
        /// <summary>
        /// Close timeouts are in milliseconds, so 120000 is the two-minute entry that the
        /// dictionary below labels as recommended.
        /// </summary>
        private const int DEFAULT_CLOSE_NOTIFY_TIMEOUT = 120000;

        private readonly string _rootTelemetry = "Settings.pageNotifications";
        /// <summary>
        /// Keys are close timeouts in milliseconds, matched against
        /// CloseNotificationsAfterSelection; values are display labels. The labels are translated
        /// once, when the instance is built. Key 0 is the "do not close" choice.
        /// </summary>
        private readonly Dictionary<int, string> _closeNotificationIntervals = new Dictionary<int, string>
        {
            {3000, string.Format(TranslationService.GetValue("SecondsTemplate"), 3)},
            {10000, string.Format(TranslationService.GetValue("SecondsTemplate"), 10)},
            {30000, string.Format(TranslationService.GetValue("SecondsTemplate"), 30)},
            {DEFAULT_CLOSE_NOTIFY_TIMEOUT, string.Format(TranslationService.GetValue("MinutesTemplate"), 2) + " (" + TranslationService.GetValue("recommended") + ")"}, 
            {180000, string.Format(TranslationService.GetValue("MinutesTemplate"), 3)}, 
            {0, TranslationService.GetValue("Donotclose")}
        };
        /// <summary>
        /// Scan reminder intervals in days. ScanReminderOption is an index into this array, so
        /// index 4 means 30 days.
        /// </summary>
        private readonly int[] _days = { 1, 3, 7, 14, 30 };

        public NotificationSettingsViewModel(ILicenseService licenseService, IMBSettings mbSettings, IRTPService rtpService, 
            IPoliciesService policiesService, IEventAggregator eventAggregator, IDialogService dialogService, 
            ISettingsOverrideService settingsOverrideService, INotificationsSettingsService notificationsSettingsService,
            ICustomizationService customizationService, IOSFacilities osFacilities, IEnvironmentService environmentService,
            IAmplitudeService amplitudeService, ILoggerFactory loggerFactory)
        {
            _licenseService = licenseService;
            _mbSettings = mbSettings;
            _policiesService = policiesService;
            _rtpService = rtpService;
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            _settingsOverrideService = settingsOverrideService;
            _notificationsSettingsService = notificationsSettingsService;
            _customizationService = customizationService;
            _osFacilities = osFacilities;
            _environmentService = environmentService;
            _amplitudeService = amplitudeService;
            _logger = loggerFactory.CreateLogger<NotificationSettingsViewModel>();

            // The ScanReminder, SecuritySummary and scheduled-scan getters below dereference
            // GetModel<ScanSettings>() without a null check. A model is therefore registered here,
            // through an empty update, when none is stored.
            if (_mbSettings.GetModel<ScanSettings>() == null)
            {
                _mbSettings.AddOrUpdate<ScanSettings>(_ => { });
            }

            // Seeds the count once. After that it is kept up to date only through the add, remove
            // and clear events handled while the page is shown, never re-read from the service.
            var gameModeAppIDs = rtpService.GetGameModeAppIDs();
            // A null array leaves the count at 0, which PlayModeCountStr shows as the
            // not-configured text.
            if (gameModeAppIDs != null)
            {
                _playModeCount = gameModeAppIDs.Length;
            }
            
            // Item1 is the label and Item2 the interval. Entries are found by interval, not by
            // position. ResetScanNewDownloads calls First on the 7-day entry and would throw if
            // that entry were removed.
            ScanNewDownloadsOptions = new List<Tuple<string, TimeSpan>>
            {
                new Tuple<string, TimeSpan>(TranslationService.GetValue("Hourly"), TimeSpan.FromHours(1)),
                new Tuple<string, TimeSpan>(TranslationService.GetValue("Daily"), TimeSpan.FromDays(1)),
                new Tuple<string, TimeSpan>(TranslationService.GetValue("Weekly") + " (" + TranslationService.GetValue("Recommended").ToLowerInvariant() + ")", TimeSpan.FromDays(7)),
                new Tuple<string, TimeSpan>(TranslationService.GetValue("EveryTwoWeeks"), TimeSpan.FromDays(14))
            };
        }

        /// <summary>
        /// Reloads the downloads settings on every navigation, because the constructor does not
        /// read them. The handlers are added here and removed in OnNavigatedFrom, so the page
        /// listens to the services only while it is shown.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _licenseService.LicenseStatePremiumChanged += OnLicenseStatePremiumChanged;
            _rtpService.AutoGameModeSwitchingChanged += OnAutoGameModeSwitchingChanged;
            _policiesService.CloseNotifyChanged += OnCloseNotifyChanged;
            _policiesService.ShowRealTimeNotificationChanged += OnShowRealTimeNotificationChanged;
            _policiesService.ShowSystemTrayNotificationChanged += OnShowSystemTrayNotificationChanged;
            _rtpService.GameModeAppAdded += OnGameModeAppAdded;
            _rtpService.GameModeAppRemoved += OnGameModeAppRemoved;
            _rtpService.GameModeAppsCleared += OnGameModeAppsCleared;
            _eventAggregator.GetEvent<SecurityAdvisorNotificationSettingChanged>().Subscribe(OnSecurityAdvisorNotificationSettingChanged);
            InitializeScanNewDownloads();
        }

        /// <summary>
        /// Always true, so navigation to this view reuses the current instance while it exists.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _licenseService.LicenseStatePremiumChanged -= OnLicenseStatePremiumChanged;
            _rtpService.AutoGameModeSwitchingChanged -= OnAutoGameModeSwitchingChanged;
            _policiesService.CloseNotifyChanged -= OnCloseNotifyChanged;
            _policiesService.ShowRealTimeNotificationChanged -= OnShowRealTimeNotificationChanged;
            _policiesService.ShowSystemTrayNotificationChanged -= OnShowSystemTrayNotificationChanged;
            _rtpService.GameModeAppAdded -= OnGameModeAppAdded;
            _rtpService.GameModeAppRemoved -= OnGameModeAppRemoved;
            _rtpService.GameModeAppsCleared -= OnGameModeAppsCleared;
            _eventAggregator.GetEvent<SecurityAdvisorNotificationSettingChanged>().Unsubscribe(OnSecurityAdvisorNotificationSettingChanged);
        }

        public bool KeepAlive => false;

        /// <summary>
        /// An unlicensed user gets the "PremiumOnly" suffix on automation ids; a licensed user gets
        /// an empty suffix.
        /// </summary>
        public string AutomationIdAppendString => IsUserLicensed ? "" : "PremiumOnly";

        /// <summary>
        /// Commands are created on first read and cached, so bindings see the same instance each
        /// time.
        /// </summary>
        public DelegateCommand ConfigureCommand => _configureCommand ?? (_configureCommand = new DelegateCommand(OnConfigureCommandClicked));

        public DelegateCommand<string> PremiumUpsellCommand => _premiumUpsellCommand ?? (_premiumUpsellCommand = new DelegateCommand<string>(ExecutePremiumUpsellCommand));

        public DelegateCommand ScanNewDownloadsOptionChangedCommand => _scanNewDownloadsOptionChangedCommand ?? (_scanNewDownloadsOptionChangedCommand = new DelegateCommand(ExecuteScanNewDownloadsChangedCommand));

        public DelegateCommand<string> RestoreDefaultSettingsCommand => _restoreDefaultSettingsCommand ?? (_restoreDefaultSettingsCommand = new DelegateCommand<string>(ExecuteRestoreDefaultSettingsCommand));

        public DelegateCommand<string> ManageAlertsCommand => _manageAlertsCommand ?? (_manageAlertsCommand = new DelegateCommand<string>(ExecuteManageAlertsCommand));

        /// <summary>
        /// Licensed means the service reports premium features. This is separate from IsUserPremium
        /// below, which checks the raw license state instead.
        /// </summary>
        public bool IsUserLicensed => _licenseService.HasPremiumFeatures;

        public bool IsUserPremium
        {
            get
            {
                var currentLicenseState = _licenseService.LicenseStatePremium;
                // Only the active and active-but-expired states count as premium;
                // ExecuteManageAlertsCommand uses this to choose between opening the account page
                // and showing the upsell.
                return currentLicenseState == _LicenseStateEnum.SolsalixLicStateActive || currentLicenseState == _LicenseStateEnum.SolsalixLicStateActiveExpired;
            }
        }

        /// <summary>
        /// Shown only when the customizations for the ContactUs module include DeviceAlerts.
        /// </summary>
        public bool IsDeviceAlertsSettingVisible => _customizationService.GetCustomizations(CustomizableModule.ContactUs).Contains(CustomizationType.DeviceAlerts);

        public bool IsTeams => _customizationService.GetCustomizations(CustomizableModule.LicenseAgreement).Contains(CustomizationType.Teams);

        public bool HideScheduledScanNotificationsWithoutThreat
        {
            // The getter masks the stored flag with IsUserLicensed, so a free user reads false
            // even when true is stored. The setter writes the raw value.
            // OnLicenseStatePremiumChanged re-raises this property when the license flips.
            get => _mbSettings.GetModel<ScanSettings>().ScheduledScansCompleteWithoutThreats && IsUserLicensed;

            set => _mbSettings.AddOrUpdate<ScanSettings>(settings =>
            {
                settings.ScheduledScansCompleteWithoutThreats = value;
            });
        }

        public bool SecuritySummaryNotif
        {
            get => _mbSettings.GetModel<ScanSettings>().SecuritySummary && IsUserLicensed;
            set => _mbSettings.AddOrUpdate<ScanSettings>(settings =>
            {
                settings.SecuritySummary = value;
            });
        }

        /// <summary>
        /// Not masked by license, matching RestoreDefaultsForFree, which resets it as well. Refresh
        /// comes from the policies service event.
        /// </summary>
        public bool ShowSystemTrayNotification
        {
            get => _policiesService.ShowSystemTrayNotification;
            set => _policiesService.ShowSystemTrayNotification = value;
        }

        /// <summary>
        /// No service event is raised for this store. The view is refreshed through the
        /// SecurityAdvisorNotificationSettingChanged aggregator event or through the reset helper.
        /// </summary>
        public bool SecurityAdvisorNotification
        {
            get => _mbSettings.GetModel<SecurityAdvisorSettings>().SecurityAdvisorNotification;

            set => _mbSettings.AddOrUpdate<SecurityAdvisorSettings>(x => x.SecurityAdvisorNotification = value);
        }

        public bool ShowRealTimeNotification
        {
            // Masked by license like the scan-settings flags above. After an external change, the
            // view is refreshed by the ShowRealTimeNotificationChanged handler.
            get => _policiesService.ShowRealTimeNotification && IsUserLicensed;
            set => _policiesService.ShowRealTimeNotification = value;
        }

        public Dictionary<int, string> CloseNotificationsAfter => _closeNotificationIntervals;

        public int CloseNotificationsAfterSelection
        {
            // The timeout is stored as uint and exposed as int. A stored value that is not a key
            // of CloseNotificationsAfter has no matching entry in the list.
            get => (int)_policiesService.CloseNotifyTimeout;
            set => _policiesService.CloseNotifyTimeout = (uint)value;
        }

        public bool ScanReminder
        {
            get => _mbSettings.GetModel<ScanSettings>().ScanReminder;
            // Turning the reminder on or off also moves the next reminder to now plus the current
            // interval. For example, an interval of 7 gives UtcNow + 7 days. The event is
            // published after the store update, so subscribers read the new values.
            set
            {
                _mbSettings.AddOrUpdate<ScanSettings>(settings =>
                {
                    settings.ScanReminder = value;
                    settings.NextScanReminderTimeUtc = DateTime.UtcNow.AddDays(settings.ScanReminderInterval);
                });

                RaisePropertyChanged(nameof(ScanReminder));
                _eventAggregator.GetEvent<ScanReminderEvent>().Publish();
            }
        }

        public bool PlayMode
        {
            // Masked by license. OnAutoGameModeSwitchingChanged raises it when the service changes
            // the value.
            get => _rtpService.AutoGameModeSwitching && IsUserLicensed;
            set => _rtpService.AutoGameModeSwitching = value;
        }

        public bool MarketingNotifications
        {
            get => _mbSettings.GetModel<NotificationsSettings>().MarketingNotifications;
            // Change notification is raised here explicitly because no service event reports
            // changes to this setting.
            set
            {
                _mbSettings.AddOrUpdate<NotificationsSettings>(x => x.MarketingNotifications = value);
                RaisePropertyChanged(nameof(MarketingNotifications));
            }
        }

        /// <summary>
        /// One label per entry in _days. Day 1 uses the singular template, so the result reads as 1
        /// day, then 3, 7, 14 and 30 days.
        /// </summary>
        public string[] ScanReminderOptions => _days.Select(day => string.Format(TranslationService.GetValue(day == 1 ? "DayTemplate" : "DaysTemplate"), day)).ToArray();

        public int ScanReminderOption
        {
            // Maps the stored interval back to its index in _days. For example, a stored 14 gives
            // index 3. A stored value not in the array, such as 5, falls back to index 0, the
            // 1-day entry.
            get => _days.Select((element, index) => new { element, index }).FirstOrDefault(x => x.element.Equals(_mbSettings.GetModel<ScanSettings>().ScanReminderInterval))?.index ?? 0;

            set
            {
                _mbSettings.AddOrUpdate<ScanSettings>(settings =>
                {
                    // The index selects the interval, so 2 stores 7 days. An index outside 0 to 4
                    // throws IndexOutOfRangeException before anything is written.
                    settings.ScanReminderInterval = _days[value];
                    settings.NextScanReminderTimeUtc = DateTime.UtcNow.AddDays(settings.ScanReminderInterval);
                });

                _eventAggregator.GetEvent<ScanReminderEvent>().Publish();
            }
        }

        /// <summary>
        /// Recomputed on every read; the count handlers raise it after changing _playModeCount.
        /// </summary>
        public string PlayModeCount => PlayModeCountStr();

        public bool ShowScanNewDownloads
        {
            get => _showScanNewDownloads;
            set => SetProperty(ref _showScanNewDownloads, value);
        }

        public bool EnableScanNewDownloads
        {
            get => _enableScanNewDownloads;
            // Publishes on every assignment, even when SetProperty found no change.
            // InitializeScanNewDownloads and ResetScanNewDownloads write the field instead, so
            // loading or resetting does not publish through here.
            set
            {
                SetProperty(ref _enableScanNewDownloads, value);
                ExecuteScanNewDownloadsChangedCommand();
            }
        }

        public List<Tuple<string, TimeSpan>> ScanNewDownloadsOptions { get; private set; }

        /// <summary>
        /// Setting the selection only stores it. The publish happens when the view runs
        /// ScanNewDownloadsOptionChangedCommand or when EnableScanNewDownloads is set.
        /// </summary>
        public Tuple<string, TimeSpan> SelectedScanNewDownloadsOption
        {
            get => _selectedScanNewDownloadsOption;
            set => SetProperty(ref _selectedScanNewDownloadsOption, value);
        }

        /// <summary>
        /// Zero gives the not-configured text, 1 the singular template, and any other value the
        /// plural template with the number. For example, 3 is formatted into "ItemsAdded".
        /// </summary>
        private string PlayModeCountStr()
        {
            if (_playModeCount == 0)
            {
                return TranslationService.GetValue("NotConfigured");
            }
            
            return _playModeCount == 1 ? string.Format(TranslationService.GetValue("ItemAdded"), _playModeCount) : string.Format(TranslationService.GetValue("ItemsAdded"), _playModeCount);
        }

        /// <summary>
        /// Re-raises every license-masked property so bindings re-read them, then recomputes the
        /// scan-new-downloads state from the override.
        /// </summary>
        private void OnLicenseStatePremiumChanged(_LicenseStateEnum licenseState)
        {
            RaisePropertyChanged(nameof(IsUserLicensed));
            RaisePropertyChanged(nameof(HideScheduledScanNotificationsWithoutThreat));
            RaisePropertyChanged(nameof(SecuritySummaryNotif));
            RaisePropertyChanged(nameof(ShowRealTimeNotification));
            RaisePropertyChanged(nameof(PlayMode));

            var scanNewDownloadsSettings = _settingsOverrideService.GetScanNewDownloads();
            // Assigned through the property, so this publishes. With the override enabled, the
            // result is true only for Allowed. With no override, it is true only for a user
            // without premium features. Unlike InitializeScanNewDownloads, the stored free setting
            // is not consulted here.
            EnableScanNewDownloads = scanNewDownloadsSettings.Enabled && scanNewDownloadsSettings.Value == FeatureStatus.Allowed ||
                                     !scanNewDownloadsSettings.Enabled && !_licenseService.HasPremiumFeatures;
            // Hidden only when an override is enabled and its value is Disabled; every other case
            // shows the option.
            ShowScanNewDownloads = !scanNewDownloadsSettings.Enabled ||
                                   scanNewDownloadsSettings.Value != FeatureStatus.Disabled;
        }

        private void OnAutoGameModeSwitchingChanged(bool _) => RaisePropertyChanged(nameof(PlayMode));

        private void OnCloseNotifyChanged(uint _) => RaisePropertyChanged(nameof(CloseNotificationsAfterSelection));

        private void OnShowRealTimeNotificationChanged(bool _) => RaisePropertyChanged(nameof(ShowRealTimeNotification));

        private void OnShowSystemTrayNotificationChanged(bool _) => RaisePropertyChanged(nameof(ShowSystemTrayNotification));

        private void OnSecurityAdvisorNotificationSettingChanged() => RaisePropertyChanged(nameof(SecurityAdvisorNotification));

        private void OnGameModeAppAdded(string _)
        {
            // Counts are adjusted in place, one per event, with no re-read of the app list from
            // the service.
            _playModeCount++;
            RaisePropertyChanged(nameof(PlayModeCount));
        }

        private void OnGameModeAppRemoved(string _)
        {
            _playModeCount--;
            RaisePropertyChanged(nameof(PlayModeCount));
        }

        private void OnGameModeAppsCleared()
        {
            // A clear always resets the count to zero, whatever it was before.
            _playModeCount = 0;
            RaisePropertyChanged(nameof(PlayModeCount));
        }

        private void OnConfigureCommandClicked()
        {
            // Asks the shell to open the primary modal for play mode; null means no parameters are
            // passed.
            _eventAggregator.GetEvent<DisplayPrimaryModalEvent>().Publish(Enums.Enums.PrimaryModalType.PlayMode, null);
        }

        private void ExecutePremiumUpsellCommand(string automationID)
        {
            // Requests the premium modal with the page's telemetry root as navigation source.
            // ExecuteManageAlertsCommand calls this as well for a user who is not premium.
            _eventAggregator.GetEvent<DisplaySecondaryModalEvent>().Publish(Enums.Enums.SecondaryModalType.Premium, new NavigationParameters
            {
                { "isPremiumFeature", true },
                { "navigationSource", _rootTelemetry }
            });
        }

        /// <summary>
        /// Runs on each navigation to the page. It combines the settings override with the stored
        /// free-tier settings for the ScanNewDownloads notification.
        /// </summary>
        private void InitializeScanNewDownloads()
        {
            var scanNewDownloadsSettings = _settingsOverrideService.GetScanNewDownloads();
            var scanNewDownloadsForFree = _notificationsSettingsService.GetSettings(NotificationType.ScanNewDownloads);

            ShowScanNewDownloads = !scanNewDownloadsSettings.Enabled || scanNewDownloadsSettings.Value != FeatureStatus.Disabled;

            // Matched by interval. If the stored interval has no entry, the selection becomes
            // null, and ExecuteScanNewDownloadsChangedCommand then publishes nothing.
            SelectedScanNewDownloadsOption = ScanNewDownloadsOptions.FirstOrDefault(x => x.Item2 == scanNewDownloadsForFree.Interval);

            // With an enabled override, only Allowed turns the option on. Without an override, the
            // stored free setting decides. The field is written directly and the change raised by
            // hand, so loading the page publishes no change event.
            _enableScanNewDownloads = scanNewDownloadsSettings.Enabled && scanNewDownloadsSettings.Value == FeatureStatus.Allowed || !scanNewDownloadsSettings.Enabled && scanNewDownloadsForFree.Enabled;
            RaisePropertyChanged(nameof(EnableScanNewDownloads));
        }

        /// <summary>
        /// Sends the enabled flag and the interval of the selected option as one tuple.
        /// </summary>
        private void ExecuteScanNewDownloadsChangedCommand()
        {
            if (SelectedScanNewDownloadsOption != null)
            {
                _eventAggregator.GetEvent<ScanNewDownloadsSettingsChangedEvent>().Publish((EnableScanNewDownloads, SelectedScanNewDownloadsOption.Item2, true));
            }
        }

        private void ExecuteRestoreDefaultSettingsCommand(string automationId)
        {
            // Refused while the notification settings area stays locked.
            if (TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)TamperProtectionArea.PreferencesNotifications))
            {
                return;
            }
            // Keys read by the dialog registered as "SimpleDialog". Yes is mapped to the confirm
            // button and Cancel to the other.
            var parameters = new DialogParameters
            {
                { "header", TranslationService.GetValue("ResetSettingsConfirmationTitle") },
                { "body", TranslationService.GetValue("ResetNotificationsSettingsConfirmationContent") },
                { "buttonTextPrimary", TranslationService.GetValue("Confirm") },
                { "buttonTextSecondary", TranslationService.GetValue("Cancel") },
                { "buttonResultPrimary", ButtonResult.Yes },
                { "buttonResultSecondary", ButtonResult.Cancel },
                { "title", TranslationService.GetValue("ResetSettingsConfirmationTitle") },
                { "height", 230 },
                { "width", 460 },
                { "automationID", "dialogRestoreDefaultSettingsConfirmation" }
            };

            // The reset runs in the dialog callback and only when the result is Yes. Closing or
            // cancelling the dialog leaves every setting unchanged.
            _dialogService.ShowDialog("SimpleDialog", parameters, (r) =>
            {
                if (r.Result == ButtonResult.Yes)
                {
                    // The license check is made at confirmation time, so it uses the state current
                    // when the user confirms.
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

        /// <summary>
        /// Settings kept in _mbSettings are refreshed by the helpers raising change notification.
        /// Policy and RTP settings rely on the services' own change events, which this page handles
        /// while shown.
        /// </summary>
        private void RestoreDefaultsForLicensed()
        {
            ResetSecuritySummaryNotification();
            _policiesService.ShowRealTimeNotification = true;
            _policiesService.ShowSystemTrayNotification = true;
            _policiesService.CloseNotifyTimeout = DEFAULT_CLOSE_NOTIFY_TIMEOUT;
            ResetSecurityAdvisorNotification();
            ResetScanReminder(false);
            ResetScanNewDownloads(false);
            ResetScheduledScansCompleteWithoutThreatsNotification();
            _rtpService.AutoGameModeSwitching = false;
            // Play mode is switched off before its app list is cleared, so the licensed reset
            // leaves no apps configured.
            _rtpService.ClearGameModeApps();
            MarketingNotifications = true;
        }

        /// <summary>
        /// The free reset leaves real-time notifications, security summary and play mode alone.
        /// Unlike the licensed reset, it turns the scan reminder and new-download scans on.
        /// </summary>
        private void RestoreDefaultsForFree()
        {
            _policiesService.ShowSystemTrayNotification = true;
            ResetSecurityAdvisorNotification();
            _policiesService.CloseNotifyTimeout = DEFAULT_CLOSE_NOTIFY_TIMEOUT;
            ResetScanReminder(true);
            ResetScanNewDownloads(true);
            ResetScheduledScansCompleteWithoutThreatsNotification();
            MarketingNotifications = true;
        }

        private void ResetSecurityAdvisorNotification(bool enabled = true)
        {
            _mbSettings.AddOrUpdate<SecurityAdvisorSettings>(x => x.SecurityAdvisorNotification = enabled);
            // Raised here because writes to _mbSettings produce no service event that this page
            // handles.
            RaisePropertyChanged(nameof(SecurityAdvisorNotification));
        }

        private void ResetScanReminder(bool enabled)
        {
            _mbSettings.AddOrUpdate<ScanSettings>(settings =>
            {
                settings.ScanReminder = enabled;
                // 30 is the last entry of _days, so ScanReminderOption reads 4 after a reset. When
                // disabled, the next reminder time is set to DateTime.MinValue instead of a date
                // 30 days ahead.
                settings.ScanReminderInterval = 30;
                settings.NextScanReminderTimeUtc = enabled ? DateTime.UtcNow.AddDays(settings.ScanReminderInterval) : DateTime.MinValue;
            });

            RaisePropertyChanged(nameof(ScanReminder));
            RaisePropertyChanged(nameof(ScanReminderOption));
        }

        private void ResetScanNewDownloads(bool enabled)
        {
            _enableScanNewDownloads = enabled;
            // Both fields are written directly, so exactly one event is published below and none
            // through the EnableScanNewDownloads setter.
            _selectedScanNewDownloadsOption = ScanNewDownloadsOptions.First(x => x.Item2 == TimeSpan.FromDays(7));
            
            // Publishes the weekly interval with the requested enabled flag, then raises both
            // properties so the view shows the reset state.
            _eventAggregator.GetEvent<ScanNewDownloadsSettingsChangedEvent>().Publish((enabled, _selectedScanNewDownloadsOption.Item2, true));
            
            RaisePropertyChanged(nameof(EnableScanNewDownloads));
            RaisePropertyChanged(nameof(SelectedScanNewDownloadsOption));
        }

        /// <summary>
        /// Both resets pass no argument, so the flag is cleared.
        /// </summary>
        private void ResetScheduledScansCompleteWithoutThreatsNotification(bool enabled = false)
        {
            _mbSettings.AddOrUpdate<ScanSettings>(settings =>
            {
                settings.ScheduledScansCompleteWithoutThreats = enabled;
            });
            RaisePropertyChanged(nameof(HideScheduledScanNotificationsWithoutThreat));
        }

        /// <summary>
        /// Called only by the licensed reset, which turns the summary on.
        /// </summary>
        private void ResetSecuritySummaryNotification(bool enabled = true)
        {
            _mbSettings.AddOrUpdate<ScanSettings>(settings =>
            {
                settings.SecuritySummary = enabled;
            });

            RaisePropertyChanged(nameof(SecuritySummaryNotif));
        }

        private void ExecuteManageAlertsCommand(string automationID)
        {
            // Premium opens the account page from the environment URL. The Uri constructor throws
            // UriFormatException if that value is not a valid absolute URI.
            if (IsUserPremium)
            {
                var myAccountUrl = new Uri(_environmentService.MyAccountURL);
                _osFacilities.OpenUrl(myAccountUrl);
                // The event source is the telemetry root plus the automation id, for example
                // "Settings.pageNotifications.X" for id X.
                var properties = new AmplitudeEventProperties
                {
                    Source = _rootTelemetry + "." + automationID
                };
                _amplitudeService.AddEvent("Launch MyAccount", properties);
            }
            else
            {
                ExecutePremiumUpsellCommand(automationID);
            }
        }
    }
}
