/*
 * Turns each raw notification into what a tray popup needs: a view name, navigation parameters and
 * tray options. The navigation parameters carry the header, body, icon, and button texts, names
 * and click actions; the tray options carry the id, auto-dismiss flag and timeout. Create picks a
 * builder by the notification's runtime type. Every builder starts from
 * CreateTrayNotificationOptions, and some then turn AutoDismiss off or set OverrideCategory.
 * Button actions are closures that run only when clicked, so they read service state at click
 * time. Those actions mark items read, reply to protection services, open URLs, or publish
 * MainWindowOpenRequested to steer the main window, often behind a TamperProtectionUtils check.
 */
using PelvaZo.Core;
using PelvaZo.Core.Enums;
using PelvaZo.Core.Events;
using PelvaZo.Core.Interfaces;
using PelvaZo.Enums;
using PelvaZo.Extensions;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Notifications;
using PelvaZo.Tray;
using PelvaZo.Tray.Interfaces;
using PelvaZo.UICommon;
using Draberia.Protection.Interop;
using Draberia.UI.TrayNotification;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using static PelvaZo.Core.Policies.PolicyEnums.Tamper;

namespace PelvaZo.NotificationFactories
{
    /// <summary>
    /// Keeps no state besides the injected services, so one instance can build any number of
    /// popups; each Create call returns new parameter objects and new closures that hold on to the
    /// notification they were built from.
    /// </summary>
    public class CustomTrayNotificationsFactory : ICustomTrayNotificationsFactory
    {
        private readonly IOSFacilities _osFacilities;
        private readonly IEventAggregator _eventAggregator;
        private readonly INotificationsManager _notificationsManager;
        private readonly IPoliciesService _policiesService;
        private readonly IDialogService _dialogService;
        private readonly IMWACService _mwacService;
        private readonly IRTPService _rtpService;
        private readonly IScanService _scanService;
        private readonly IScannerController _scannerController;
        private readonly IARWService _arwService;
        private readonly IAEService _aeService;
        private readonly IUpdateService _updateService;
        private readonly IVPNService _vpnService;
        private readonly ILicenseService _licenseService;
        /// <summary>
        /// Supplies ShortProductName, which is formatted into the trial-expiring titles.
        /// </summary>
        private readonly IMBAMService _solsalixService;
        private readonly IMBSettings _mbSettings;
        private readonly ICartUrlService _cartUrlService;
        private readonly ICustomizationService _customizationService;
        /// <summary>
        /// Receives the analytics events sent by the cart, trial and scan buttons.
        /// </summary>
        private readonly IAmplitudeService _amplitudeService;
        /// <summary>
        /// Decides, through GetNotificationsOverrideCategoryEnabled, whether builders set
        /// OverrideCategory on the tray options.
        /// </summary>
        private readonly IRegistryService _registryService;
        /// <summary>
        /// Looks up the template that goes with an IrisNotification message.
        /// </summary>
        private readonly IIrisTargetService _irisTargetService;

        /// <summary>
        /// Only stores the services and calls none of them, so building the factory has no side
        /// effects; each service is first touched when Create runs or when a button is clicked.
        /// </summary>
        public CustomTrayNotificationsFactory(IOSFacilities osFacilities,
                                              IEventAggregator eventAggregator,
                                              INotificationsManager notificationsManager,
                                              IPoliciesService policiesService,
                                              IDialogService dialogService,
                                              IMWACService mwacService,
                                              IRTPService rtpService,
                                              IARWService arwService,
                                              IAEService aeService,
                                              IUpdateService updateService,
                                              IScanService scanService,
                                              IScannerController scannerController,
                                              IVPNService vpnService,
                                              ILicenseService licenseService,
                                              IMBAMService solsalixService,
                                              IMBSettings mbSettings,
                                              ICartUrlService cartUrlService,
                                              ICustomizationService customizationService,
                                              IAmplitudeService amplitudeService,
                                              IRegistryService registryService,
                                              IIrisTargetService irisTargetService)
        {
            _osFacilities = osFacilities;
            _eventAggregator = eventAggregator;
            _notificationsManager = notificationsManager;
            _policiesService = policiesService;
            _dialogService = dialogService;
            _mwacService = mwacService;
            _rtpService = rtpService;
            _arwService = arwService;
            _aeService = aeService;
            _updateService = updateService;
            _scanService = scanService;
            _scannerController = scannerController;
            _vpnService = vpnService;
            _licenseService = licenseService;
            _solsalixService = solsalixService;
            _mbSettings = mbSettings;
            _cartUrlService = cartUrlService;
            _customizationService = customizationService;
            _amplitudeService = amplitudeService;
            _registryService = registryService;
            _irisTargetService = irisTargetService;
        }

        /// <summary>
        /// Matches on the runtime type, arm by arm in order, and hands the concrete notification to
        /// its builder. A null argument matches no type pattern and falls to the discard arm, as
        /// does any unlisted type, so the caller gets an empty TrayNotificationParameters rather
        /// than an exception. A new type that derives from a listed one must get its arm above the
        /// base type's arm, because the compiler rejects an arm that an earlier pattern already
        /// covers.
        /// </summary>
        public ITrayNotificationParameters Create(IRawNotification rawNotification)
        {
            return rawNotification switch
            {
                RebootNotification rebootNotification => CreateForReboot(rebootNotification),
                ExploitBlockedNotification exploitBlockedNotification => CreateForAeBlocked(exploitBlockedNotification),
                WebsiteBlockedNotification websiteBlockedNotification => CreateForWebsiteBlocked(websiteBlockedNotification),
                ArwThreatNotification arwThreatNotification => CreateForArwThreat(arwThreatNotification),
                RtpThreatNotification rtpThreatNotification => CreateForRtpBlocked(rtpThreatNotification),
                QuarantineItemAddedNotification quarantineBlockedNotification => CreateForQuarantineItemAdded(quarantineBlockedNotification),
                MwacActionPromptedNotification mwacActionPromptedNotification => CreateForMwacActionPrompted(mwacActionPromptedNotification),
                RtpActionPromptedNotification actionPromptedNotification => CreateForRtpActionPrompted(actionPromptedNotification),
                SupportToolNotification supportToolNotification => CreateForSupportToolNotification(supportToolNotification),
                ProtectionDisabledNotification protectionDisabledNotification => CreateForProtectionDisabledNotification(protectionDisabledNotification),
                ScanNotification scanNotification => CreateForScanNotification(scanNotification),
                ScanReminderNotification scanReminderNotification => CreateForScanReminderNotification(scanReminderNotification),
                VpnConnectionNotification vpnConnectionNotification => CreateForVpnConnectionNotification(vpnConnectionNotification),
                VpnAutoConnectNotification vpnAutoConnectNotification => CreateForVpnAutoConnectNotification(vpnAutoConnectNotification),
                VpnReconnectFromPauseNotification vpnReconnectFromPauseNotification => CreateForVpnReconnectNotification(vpnReconnectFromPauseNotification),
                UpdateNotification updateNotification => CreateForUpdateNotification(updateNotification),
                LicenseExpiredNotification licenseExpirationNotification => CreateForLicenseExpiredNotification(licenseExpirationNotification),
                SecurityAdvisorNotification securityAdvisorNotification => CreateForSAIssueNotification(securityAdvisorNotification),
                ScanNewDownloadsNotification scanNewDownloadsNotification => CreateForScanNewDownloadsNotification(scanNewDownloadsNotification),
                TrialLifecycleNotification trialLifecycleNotification => CreateForTrialLifecycleNotification(trialLifecycleNotification),
                TrialResetNotification trialResetNotification => CreateForTrialResetNotification(trialResetNotification),
                WelcomeToMb5Notification welcomeToMb5Notification => CreateWelcomeToMb5Notification(welcomeToMb5Notification),
                IrisNotification irisNotification => CreateIrisNotification(irisNotification),
                _ => new TrayNotificationParameters()
            };
        }

        #region Notification Getters
        /// <summary>
        /// Reads the policy value on every access and casts it to int; the same number feeds both
        /// the tray timeout and the auto-dismiss switch below.
        /// </summary>
        private int TimeoutDuration => (int)_policiesService.CloseNotifyTimeout;

        /// <summary>
        /// A timeout of 0 turns auto-dismiss off for every notification, whatever
        /// ShouldAutoDismissNotification returns for its type.
        /// </summary>
        private bool UserAllowedAutoDismiss => TimeoutDuration != 0;

        /// <summary>
        /// These four checks read live service state on each access rather than caching it, so
        /// ToggleRtpProtection sees current values both before the password prompt and when it
        /// decides which layers to start.
        /// </summary>
        private bool MalwareProtectionDisabled => _rtpService.State != _RTPState.RS_ENABLED;

        private bool RansomwareProtectionDisabled => _arwService.ProtectionState != _ArwState.ARWS_ON;

        private bool ExploitProtectionDisabled => _aeService.ProtectionState != _AeState.AES_ON;

        private bool WebProtectionDisabled => _mwacService.ProtectionState != _MwacState.MWACS_ON;

        /// <summary>
        /// Builds an info popup with a single Reboot Now button; AutoDismiss comes out false
        /// because ShouldAutoDismissNotification returns false for RebootNotification. The
        /// automation id is the notification's RootTelemetry.
        /// </summary>
        private TrayNotificationParameters CreateForReboot(RebootNotification notification)
        {
            var trayConfiguration = CreateTrayNotificationOptions(notification);
            var navParameters = new NavigationParameters
            {
                { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },
                { "notificationIcon", NotificationIcon.InfoRepair },
                { "header", TranslationService.GetValue("RebootRequired") },
                { "body", TranslationService.GetValue("RestartForRecentUpdate") },
                { "automationID", notification.RootTelemetry },
                { "buttonTextPrimary", TranslationService.GetValue("RebootNow") },
                { "buttonNamePrimary", "buttonRebootNow" },
                { "buttonActionPrimary", new Action(() => {
                    // Runs only on click; the restart goes straight to the OS facade, with no
                    // confirmation step in this action.
                    _osFacilities.RestartComputer();
                }) },
            };
            return new TrayNotificationParameters()
            {
                ViewName = "SimpleNotificationView",
                NavigationParameters = navParameters,
                TrayConfiguration = trayConfiguration,
            };
        }

        /// <summary>
        /// Fills the exploit view with the app name, layer text and technique from the
        /// notification. Header and body are looked up for NotificationType.ExploitBlocked, not for
        /// the notification's own type.
        /// </summary>
        private TrayNotificationParameters CreateForAeBlocked(ExploitBlockedNotification notification)
        {
            var trayConfiguration = CreateTrayNotificationOptions(notification);
            var navParameters = new NavigationParameters
            {
                { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },
                { "header", NotificationUtils.GetTitle(NotificationType.ExploitBlocked) },
                { "body", NotificationUtils.GetDescription(NotificationType.ExploitBlocked) },
                { "affectedApplication", notification.AppDisplayName },
                { "protectionLayer", notification.LayerText },
                { "protectionTechnique", notification.ProtectionTechnique },
                { "buttonTextPrimary", TranslationService.GetValue("ViewReport") },
                { "buttonNamePrimary", "buttonViewReport" },
                { "buttonActionPrimary", new Action(() => {
                        // Marks the item read before the tamper check, so it counts as read even
                        // if the tamper prompt then stops navigation.
                        _notificationsManager.MarkAsRead(notification.ID);

                        // The history page opens only when TamperProtectionLock returns false for
                        // the ScanHistory area; otherwise nothing is published here.
                        if (!TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)TamperProtectionAreaMask.ScanHistory))
                        {
                            // Deep-links the main window to the detection history modal on its
                            // History tab.
                            _eventAggregator.GetEvent<MainWindowOpenRequested>().Publish(
                                OpenReason.DeepLink,
                                Enums.Enums.PrimaryModalType.DetectionHistory,
                                new NavigationParameters { { "tab", Enums.Enums.DetectionHistoryTab.History } });
                        }
                    })
                },
                { "buttonTextSecondary", TranslationService.GetValue("Close") },
                { "buttonNameSecondary", "buttonClose" },
                { "buttonActionSecondary", new Action(() => {
                        // Close does nothing but mark the notification read.
                        _notificationsManager.MarkAsRead(notification.ID);
                    })
                },
            };

            return new TrayNotificationParameters()
            {
                ViewName = "ExploitBlockedNotificationView",
                NavigationParameters = navParameters,
                TrayConfiguration = trayConfiguration
            };
        }

        /// <summary>
        /// Sets the shared buttons first and adds header and body afterwards by category, so the
        /// keys in the set differ between cryptominer blocks and other blocks.
        /// </summary>
        private TrayNotificationParameters CreateForWebsiteBlocked(WebsiteBlockedNotification notification)
        {
            var trayConfiguration = CreateTrayNotificationOptions(notification);
            var navParameters = new NavigationParameters
            {
                { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },

                { "buttonTextPrimary", TranslationService.GetValue("ManageExclusions") },
                { "buttonNamePrimary", "buttonManageExclusions" },
                { "buttonActionPrimary", new Action(() =>
                    {
                        // Marks the item read first, then goes through ShowAllowList, which opens
                        // the allow list only if the tamper check lets it.
                        _notificationsManager.MarkAsRead(notification.ID);
                        ShowAllowList();
                    })
                },
                { "buttonTextSecondary", TranslationService.GetValue("Close") },
                { "buttonNameSecondary", "buttonClose" },
                { "buttonActionSecondary", new Action(() =>
                    {
                        _notificationsManager.MarkAsRead(notification.ID);
                    })
                },
            };

            // ThreatCategory is an int compared with the enum value. Every category other than
            // Cryptominer gets the detailed exploit-page layout with connection details.
            if (notification.ThreatCategory != (int)MWACThreatCategory.Cryptominer)
            {
                // The header joins the exploit-page title and the category name with one space;
                // for a title "T" and category "C" the header reads "T C".
                navParameters.Add("header", string.Concat(NotificationUtils.GetTitle(NotificationType.MWACExploitPageBlocked), " ", NotificationUtils.GetMWACThreatCategory((MWACThreatCategory)notification.ThreatCategory)));
                navParameters.Add("body", NotificationUtils.GetDescription(NotificationType.MWACExploitPageBlocked));
                navParameters.Add("domain", notification.Domain);
                navParameters.Add("ipAddress", notification.IpAddress);
                navParameters.Add("port", notification.Port.ToString());
                // Direction true shows the translated Outbound label, false the Inbound label.
                navParameters.Add("type", notification.Direction ? TranslationService.GetValue("Outbound") : TranslationService.GetValue("Inbound"));
                navParameters.Add("file", notification.ProcessPath);
            }
            else
            {
                // Cryptominer blocks get the plain web-page title and description, with no domain,
                // address, port, direction or file keys.
                navParameters.Add("header", NotificationUtils.GetTitle(NotificationType.MWACWebPageBlocked));
                navParameters.Add("body", NotificationUtils.GetDescription(NotificationType.MWACWebPageBlocked));
            }

            return new TrayNotificationParameters()
            {
                ViewName = "WebsiteBlockedNotificationView",
                NavigationParameters = navParameters,
                TrayConfiguration = trayConfiguration
            };
        }

        /// <summary>
        /// Header and body follow the notification's own NotificationType. The Open Quarantine
        /// button is offered only for ArwBlocked, while Close is always present.
        /// </summary>
        private TrayNotificationParameters CreateForArwThreat(ArwThreatNotification notification)
        {
            string buttonSecondaryText = TranslationService.GetValue("Close");
            string buttonPrimaryText = TranslationService.GetValue("OpenQuarantine");

            Action secondaryAction = new Action(() =>
            {
                _notificationsManager.MarkAsRead(notification.ID);
            });

            // Opens quarantine behind its tamper check and then marks the item read, so the mark
            // happens even when the tamper lock stops navigation.
            Action primaryAction = new Action(() =>
            {
                ShowQuarantinedItems();
                _notificationsManager.MarkAsRead(notification.ID);
            });

            // For any type other than ArwBlocked, the primary text and name become empty strings
            // and the primary action null, leaving the view with just Close.
            bool openQuarantine = (notification.NotificationType == NotificationType.ArwBlocked);

            var trayConfiguration = CreateTrayNotificationOptions(notification);
            var navParameters = new NavigationParameters
            {
                { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },
                { "header", NotificationUtils.GetTitle(notification.NotificationType) },
                { "body", NotificationUtils.GetDescription(notification.NotificationType) },
                { "name", notification.ThreatName },
                { "path", notification.ObjectName },
                { "detectionId", notification.DetectionId },
                { "buttonTextPrimary", (openQuarantine ? buttonPrimaryText : string.Empty) },
                { "buttonNamePrimary", (openQuarantine ?"buttonOpenQuarantine":string.Empty) },
                { "buttonActionPrimary", (openQuarantine ? primaryAction : null) },
                { "buttonTextSecondary", buttonSecondaryText },
                { "buttonNameSecondary", "buttonClose"},
                { "buttonActionSecondary", secondaryAction }
            };
            return new TrayNotificationParameters()
            {
                ViewName = "RansomwareBlockedNotificationView",
                NavigationParameters = navParameters,
                TrayConfiguration = trayConfiguration
            };
        }

        /// <summary>
        /// Header, body and the type label are all derived from the notification's NotificationType
        /// through NotificationUtils.
        /// </summary>
        private TrayNotificationParameters CreateForRtpBlocked(RtpThreatNotification notification)
        {
            var trayConfiguration = CreateTrayNotificationOptions(notification);
            var navParameters = new NavigationParameters
            {
                { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },
                { "header", NotificationUtils.GetTitle(notification.NotificationType) },
                { "body", NotificationUtils.GetDescription(notification.NotificationType) },
                { "name", notification.ThreatName },
                { "path", notification.ObjectName },
                { "type", NotificationUtils.GetRtpTypeStr(notification.NotificationType) },
                { "buttonTextPrimary", TranslationService.GetValue("OpenQuarantine") },
                { "buttonNamePrimary", "buttonOpenQuarantine" },
                { "buttonActionPrimary", new Action(() =>
                    {
                        // Marking read comes before the tamper-checked quarantine navigation, so
                        // the item is read even when navigation is refused.
                        _notificationsManager.MarkAsRead(notification.ID);
                        ShowQuarantinedItems();
                    })
                },
                { "buttonTextSecondary", TranslationService.GetValue("Close") },
                { "buttonNameSecondary", "buttonClose" },
                { "buttonActionSecondary", new Action(() =>
                    {
                        _notificationsManager.MarkAsRead(notification.ID);
                    })
                },
            };
            return new TrayNotificationParameters()
            {
                ViewName = "RTPBlockedNotificationView",
                NavigationParameters = navParameters,
                TrayConfiguration = trayConfiguration
            };
        }

        /// <summary>
        /// Uses the same view and buttons as the RTP blocked popup. The path comes from ObjectPath
        /// instead of ObjectName, and the type label is computed from this notification's type.
        /// </summary>
        private TrayNotificationParameters CreateForQuarantineItemAdded(QuarantineItemAddedNotification notification)
        {
            var trayConfiguration = CreateTrayNotificationOptions(notification);
            var navParameters = new NavigationParameters
            {
                { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },
                { "type", NotificationUtils.GetRtpTypeStr(notification.NotificationType)},
                { "header", NotificationUtils.GetTitle(notification.NotificationType) },
                { "body",  NotificationUtils.GetDescription(notification.NotificationType)},
                { "name", notification.ThreatName },
                { "path", notification.ObjectPath},
                { "buttonTextPrimary", TranslationService.GetValue("OpenQuarantine") },
                { "buttonNamePrimary", "buttonOpenQuarantine" },
                { "buttonActionPrimary", new Action(() =>
                    {
                        _notificationsManager.MarkAsRead(notification.ID);
                        ShowQuarantinedItems();
                    })
                },
                { "buttonTextSecondary", TranslationService.GetValue("Close") },
                { "buttonNameSecondary", "buttonClose" },
                { "buttonActionSecondary", new Action(() =>
                    {
                        _notificationsManager.MarkAsRead(notification.ID);
                    })
                },
            };
            return new TrayNotificationParameters()
            {
                ViewName = "RTPBlockedNotificationView",
                NavigationParameters = navParameters,
                TrayConfiguration = trayConfiguration
            };
        }

        /// <summary>
        /// Asks the user what web protection should do with a detection. Each button sends its
        /// reply with the notification's MessageId, which ties the answer to this prompt. None of
        /// these buttons marks the notification read.
        /// </summary>
        private TrayNotificationParameters CreateForMwacActionPrompted(MwacActionPromptedNotification notification)
        {
            var trayConfiguration = CreateTrayNotificationOptions(notification);
            var navParameters = new NavigationParameters
            {
                { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },
                { "name", notification.ThreatName },
                { "path", notification.ObjectName },
                { "buttonTextPrimary", TranslationService.GetValue("Quarantine") },
                { "buttonNamePrimary", "buttonQuarantine" },
                { "buttonActionPrimary", new Action(() =>
                    {
                        _mwacService.SendReply(notification.MessageId, _MWACAction.MWAC_ACTION_QUARANTINE);
                    })
                },
                { "buttonTextSecondary", TranslationService.GetValue("AlwaysIgnore") },
                { "buttonNameSecondary", "buttonAlwaysIgnore" },
                { "buttonActionSecondary", new Action(() =>
                    {
                        // Always Ignore and Ignore Once both send MWAC_ACTION_IGNORE in this
                        // builder, and neither adds an exclusion.
                        _mwacService.SendReply(notification.MessageId, _MWACAction.MWAC_ACTION_IGNORE);
                    })
                },
                { "buttonTextTertiary", TranslationService.GetValue("IgnoreOnce") },
                { "buttonNameTertiary", "buttonIgnoreOnce" },
                { "buttonActionTertiary", new Action(() =>
                    {
                        _mwacService.SendReply(notification.MessageId, _MWACAction.MWAC_ACTION_IGNORE);
                    })
                },
            };

            // Names that start with "PUP" get the PUP texts; every other name gets the malware
            // heuristic texts. StartsWith(string) here is case-sensitive and culture-aware, and a
            // null ThreatName would throw.
            if (notification.ThreatName.StartsWith("PUP"))
            {
                navParameters.Add("type", TranslationService.GetValue("PUPType"));
                navParameters.Add("header", TranslationService.GetValue("PUPBlockedFull"));
                navParameters.Add("body", TranslationService.GetValue("GeneralBlockNotificationPUPDescription"));
            }
            else
            {
                navParameters.Add("type", TranslationService.GetValue("MalwareHeuristicWebThreat"));
                navParameters.Add("header", TranslationService.GetValue("MalwareHeuristicWebThreatBlocked"));
                navParameters.Add("body", TranslationService.GetValue("GeneralBlockNotificationMalwareDescription"));
                // Keeps malware prompts on screen. ShouldAutoDismissNotification already returns
                // false for this type, so both branches end with AutoDismiss false.
                trayConfiguration.AutoDismiss = false;
            }

            return new TrayNotificationParameters()
            {
                ViewName = "GeneralBlockNotificationView",
                NavigationParameters = navParameters,
                TrayConfiguration = trayConfiguration
            };
        }

        /// <summary>
        /// Builds the same three-button prompt as the web one, but answers the real-time protection
        /// service. The "PUP" and "PUM" prefixes are tested in that order to pick the texts.
        /// </summary>
        private TrayNotificationParameters CreateForRtpActionPrompted(RtpActionPromptedNotification notification)
        {
            var trayConfiguration = CreateTrayNotificationOptions(notification);
            var navParameters = new NavigationParameters
            {
                { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },
                { "name", notification.ThreatName },
                { "path", notification.ObjectName },
                { "buttonTextPrimary", TranslationService.GetValue("Quarantine") },
                { "buttonNamePrimary", "buttonQuarantine" },
                { "buttonActionPrimary", new Action(() =>
                    {
                        _rtpService.SendReply(notification.MessageId, _RTPAction.RTP_ACTION_QUARANTINE);
                    })
                },
                { "buttonTextSecondary", TranslationService.GetValue("AlwaysIgnore") },
                { "buttonNameSecondary", "buttonAlwaysIgnore" },
                { "buttonActionSecondary", new Action(() =>
                    {
                        // Always Ignore allows this detection and also adds the object's path as a
                        // path-type scan exclusion; Ignore Once only sends the allow reply.
                        _rtpService.SendReply(notification.MessageId, _RTPAction.RTP_ACTION_ALLOW);
                        _scannerController.AddScanExclusion(_ScanExclusionType.SE_TYPE_PATH, notification.ObjectName);
                    })
                },
                { "buttonTextTertiary", TranslationService.GetValue("IgnoreOnce") },
                { "buttonNameTertiary", "buttonIgnoreOnce" },
                { "buttonActionTertiary", new Action(() =>
                    {
                        _rtpService.SendReply(notification.MessageId, _RTPAction.RTP_ACTION_ALLOW);
                    })
                },
            };

            // For example, a name "PUP.Example" takes the first branch, "PUM.Example" the second,
            // and any other name such as "Trojan.Example" falls through to the malware texts.
            if (notification.ThreatName.StartsWith("PUP"))
            {
                navParameters.Add("type", TranslationService.GetValue("PUPType"));
                navParameters.Add("header", TranslationService.GetValue("PUPBlockedFull"));
                navParameters.Add("body", TranslationService.GetValue("GeneralBlockNotificationPUPDescription"));
            }
            else if (notification.ThreatName.StartsWith("PUM"))
            {
                navParameters.Add("type", TranslationService.GetValue("PUMType"));
                navParameters.Add("header", TranslationService.GetValue("PUMBlockedFull"));
                navParameters.Add("body", TranslationService.GetValue("GeneralBlockNotificationPUMDescription"));
            }
            else
            {
                navParameters.Add("type", TranslationService.GetValue("Malware"));
                navParameters.Add("header", TranslationService.GetValue("MalwareBlocked"));
                navParameters.Add("body", TranslationService.GetValue("GeneralBlockNotificationMalwareDescription"));
                // As in the web prompt, only the malware branch sets AutoDismiss false here, and
                // the type's auto-dismiss rule already gives false.
                trayConfiguration.AutoDismiss = false;
            }

            return new TrayNotificationParameters()
            {
                ViewName = "GeneralBlockNotificationView",
                NavigationParameters = navParameters,
                TrayConfiguration = trayConfiguration
            };
        }

        /// <summary>
        /// Builds an error popup offering the support tool. It stays on screen because
        /// ShouldAutoDismissNotification returns false for SupportToolNotification.
        /// </summary>
        private TrayNotificationParameters CreateForSupportToolNotification(SupportToolNotification notification)
        {
            var trayConfiguration = CreateTrayNotificationOptions(notification);
            // The body joins two translated strings with a newline so they appear on two lines.
            var navParameters = new NavigationParameters
            {
                { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },
                { "notificationIcon", NotificationIcon.Error},
                { "header", TranslationService.GetValue("RTPErrorOccured") },
                { "body", TranslationService.GetValue("ProtectionLayersNotResponding") + "\n" + TranslationService.GetValue("ForFurtherAssistance") },
                { "buttonTextPrimary", TranslationService.GetValue("DownloadTool") },
                { "buttonNamePrimary", "buttonDownloadTool" },
                { "buttonActionPrimary", new Action(() =>
                    {
                        // Download Tool only opens the main window on the SELTANIAConfirmation
                        // secondary modal; this action starts no download itself.
                        _eventAggregator.GetEvent<MainWindowOpenRequested>().Publish(OpenReason.DeepLink, Enums.Enums.SecondaryModalType.SELTANIAConfirmation);
                    })
                },
                { "buttonTextSecondary", TranslationService.GetValue("Close") },
                { "buttonNameSecondary", "buttonClose" },
                { "buttonActionSecondary", new Action(() => { }) },
            };
            return new TrayNotificationParameters()
            {
                ViewName = "SimpleNotificationView",
                NavigationParameters = navParameters,
                TrayConfiguration = trayConfiguration
            };
        }

        /// <summary>
        /// Builds a warning popup. Turn On restarts whichever protection layers are off, and Manage
        /// Settings opens the real-time protection settings page; both actions pass through tamper
        /// checks.
        /// </summary>
        private TrayNotificationParameters CreateForProtectionDisabledNotification(ProtectionDisabledNotification notification)
        {
            var trayConfiguration = CreateTrayNotificationOptions(notification);
            var navParameters = new NavigationParameters
            {
                { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },
                { "notificationIcon", NotificationIcon.Warning },
                { "header", TranslationService.GetValue("RTPTurnedOff") },
                { "body", TranslationService.GetValue("RTPTurnedOffDescription") },
                { "buttonTextPrimary", TranslationService.GetValue("TurnOn") },
                { "buttonNamePrimary", "buttonTurnOn" },
                { "buttonActionPrimary", new Action(() => ToggleRtpProtection()) },
                { "buttonTextSecondary", TranslationService.GetValue("ManageSettings") },
                { "buttonNameSecondary", "buttonManageSettings" },
                { "buttonActionSecondary", new Action(() => ShowSettingsRealTimeProtectionPage()) },
            };
            return new TrayNotificationParameters()
            {
                ViewName = "SimpleNotificationView",
                NavigationParameters = navParameters,
                TrayConfiguration = trayConfiguration
            };
        }

        /// <summary>
        /// Picks body and icon from three flags in priority order: no detections first, then
        /// AutoClean, then PupOrPumOnly. The icon chosen then decides the buttons. Success gets
        /// View Scan Report plus Close; anything else gets View Scan Results and stays on screen.
        /// </summary>
        private TrayNotificationParameters CreateForScanNotification(ScanNotification notification)
        {
            var trayConfiguration = CreateTrayNotificationOptions(notification);

            // With the registry switch on, the override category separates scans with detections
            // from scans without.
            if (_registryService.GetNotificationsOverrideCategoryEnabled())
            {
                trayConfiguration.OverrideCategory = notification.HasDetections ? "ScanNotificationWithDetections" : "ScanNotification";
            }

            var navParameters = new NavigationParameters
            {
                { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },
                { "header", TranslationService.GetValue("NotificationScanComplete") },
            };

            // Worked case: HasDetections true, AutoClean false and PupOrPumOnly true give the
            // PUP/PUM not-auto-cleaned body with a Warning icon. With AutoClean true the icon is
            // Success whatever PupOrPumOnly says.
            if (!notification.HasDetections)
            {
                navParameters.Add("body", TranslationService.GetValue("AwesomeNoThreats"));
                navParameters.Add("notificationIcon", NotificationIcon.Success);
            }
            else if (notification.AutoClean)
            {
                navParameters.Add("body", notification.PupOrPumOnly ? TranslationService.GetValue("DetectionsPupPumAutoClean") : TranslationService.GetValue("DetectionsAutoClean"));
                navParameters.Add("notificationIcon", NotificationIcon.Success);
            }
            else if (notification.PupOrPumOnly)
            {
                navParameters.Add("body", TranslationService.GetValue("DetectionsPupPumNotAutoClean"));
                navParameters.Add("notificationIcon", NotificationIcon.Warning);
            }
            else
            {
                navParameters.Add("body", TranslationService.GetValue("DetectionsNotAutoClean"));
                navParameters.Add("notificationIcon", NotificationIcon.Error);
            }

            // Reads back the icon just added instead of testing the flags again. Every branch
            // above adds notificationIcon, so the lookup always finds a value.
            if (navParameters.GetValue<NotificationIcon>("notificationIcon") == NotificationIcon.Success)
            {
                navParameters.Add("buttonTextPrimary", TranslationService.GetValue("ViewScanReport"));
                navParameters.Add("buttonNamePrimary", "buttonViewScanReport");
                navParameters.Add("buttonActionPrimary", new Action(() =>
                    {
                        // Scan state is read at click time, not when the popup was built.
                        // Completed or Interrupted opens ScanResults; any other state opens
                        // ThreatsGrid.
                        var state = _scanService.GetScanState();
                        var scannerPage = (state == ScanState.Completed || state == ScanState.Interrupted) ? Enums.ScannerEnums.ScannerPage.ScanResults : Enums.ScannerEnums.ScannerPage.ThreatsGrid;
                        // The nested pageNavigationParameters carry showScanReport=true on to the
                        // scanner page, next to the tab and page choice.
                        _eventAggregator.GetEvent<MainWindowOpenRequested>().Publish(
                            OpenReason.DeepLink,
                            Enums.Enums.PrimaryModalType.Scanner,
                            new NavigationParameters 
                            { 
                                {"tab", Enums.Enums.ScannerTab.ScanStatus}, 
                                {"scannerPage", scannerPage},
                                { "pageNavigationParameters", new NavigationParameters {{"showScanReport", true}} }
                            });
                    })
                );

                navParameters.Add("buttonTextSecondary", TranslationService.GetValue("Close"));
                navParameters.Add("buttonNameSecondary", "buttonClose");
                navParameters.Add("buttonActionSecondary", new Action(() => { }));
            }
            else
            {
                navParameters.Add("buttonTextPrimary", TranslationService.GetValue("ViewScanResults"));
                navParameters.Add("buttonNamePrimary", "buttonViewScanResults");
                navParameters.Add("buttonActionPrimary", new Action(() =>
                    {
                        // Publishes only the open reason, so the main window opens with no
                        // specific modal or tab.
                        _eventAggregator.GetEvent<MainWindowOpenRequested>().Publish(OpenReason.DeepLink);
                    })
                );
                // Keeps popups whose detections were not auto-cleaned on screen until the user
                // acts.
                trayConfiguration.AutoDismiss = false;
            }

            return new TrayNotificationParameters()
            {
                ViewName = "SimpleNotificationView",
                NavigationParameters = navParameters,
                TrayConfiguration = trayConfiguration
            };
        }

        /// <summary>
        /// Passes only telemetry properties to ScanReminderNotificationView; this builder sets no
        /// header, body or button keys.
        /// </summary>
        private TrayNotificationParameters CreateForScanReminderNotification(ScanReminderNotification notification)
        {
            var trayConfiguration = CreateTrayNotificationOptions(notification);
            var navParameters = new NavigationParameters
            {
                { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },
            };

            return new TrayNotificationParameters()
            {
                ViewName = "ScanReminderNotificationView",
                NavigationParameters = navParameters,
                TrayConfiguration = trayConfiguration
            };
        }

        /// <summary>
        /// Sets no telemetry properties and no button names. The header is a fixed string, not a
        /// translation key, and the OK button does nothing.
        /// </summary>
        private TrayNotificationParameters CreateForVpnConnectionNotification(VpnConnectionNotification notification)
        {
            var trayConfiguration = CreateTrayNotificationOptions(notification);
            var navParameters = new NavigationParameters
            {
                { "notificationIcon", NotificationIcon.Normal },
                { "header", "Draberia VPN" },
                { "buttonTextPrimary", TranslationService.GetValue("Ok") },
                { "buttonActionPrimary", new Action(() => { }) },
            };

            // Only the disconnected and connected states add a body; any other state leaves the
            // popup without one.
            switch (notification.ConnectionState)
            {
                case _VPNConnectionState.VPN_CONNECTION_STATE_DISCONNECTED:
                    navParameters.Add("body", TranslationService.GetValue("VpnDisconnected"));
                    break;
                case _VPNConnectionState.VPN_CONNECTION_STATE_CONNECTED:
                    navParameters.Add("body", TranslationService.GetValue("VpnConnected"));
                    break;
            }

            return new TrayNotificationParameters()
            {
                ViewName = "SimpleNotificationView",
                NavigationParameters = navParameters,
                TrayConfiguration = trayConfiguration
            };
        }

        /// <summary>
        /// Builds a popup shown for VPN auto-connect. Not Now disconnects, and Manage Settings
        /// opens the VPN settings page behind a tamper check.
        /// </summary>
        private TrayNotificationParameters CreateForVpnAutoConnectNotification(VpnAutoConnectNotification notification)
        {
            var trayConfiguration = CreateTrayNotificationOptions(notification);
            var navParameters = new NavigationParameters
            {
                { "notificationIcon", NotificationIcon.Normal },
                { "header", TranslationService.GetValue("VpnConnecting") },
                { "buttonTextPrimary", TranslationService.GetValue("ManageSettings") },
                { "buttonActionPrimary", new Action(() => ShowSettingsVpnPage()) },
                { "buttonTextSecondary", TranslationService.GetValue("NotNow") },
                { "buttonActionSecondary", new Action(() =>
                    {
                        _vpnService.Disconnect();
                    })
                },
            };

            // The body depends on the auto-connect reason; reasons other than unsecured Wi-Fi and
            // open hotspot leave the popup without a body.
            switch (notification.AutoConnectReason)
            {
                case _VPNAutoConnectReason.VPN_AUTO_CONNECT_REASON_UNSECURED_WIFI:
                    navParameters.Add("body", TranslationService.GetValue("VpnConnectingDescPublicNetwork"));
                    break;
                case _VPNAutoConnectReason.VPN_AUTO_CONNECT_REASON_OPEN_HOTSPOT:
                    navParameters.Add("body", TranslationService.GetValue("VpnConnectingDescOpenNetwork"));
                    break;
            }

            return new TrayNotificationParameters()
            {
                ViewName = "SimpleNotificationView",
                NavigationParameters = navParameters,
                TrayConfiguration = trayConfiguration
            };
        }

        /// <summary>
        /// Builds a single-button popup whose action pauses the VPN again for the 15-minute
        /// duration.
        /// </summary>
        private TrayNotificationParameters CreateForVpnReconnectNotification(VpnReconnectFromPauseNotification notification)
        {
            var trayConfiguration = CreateTrayNotificationOptions(notification);
            var navParameters = new NavigationParameters
            {
                { "notificationIcon", NotificationIcon.Normal },
                { "header", TranslationService.GetValue("VpnReconnectingFromPauseTitle") },
                { "body", TranslationService.GetValue("VpnReconnectingFromPauseDesc") },
                { "buttonTextPrimary", TranslationService.GetValue("Snooze15Mins") },
                { "buttonActionPrimary", new Action(() => _vpnService.PauseVPN(VPNPauseType.Duration15Min)) },
            };

            return new TrayNotificationParameters()
            {
                ViewName = "SimpleNotificationView",
                NavigationParameters = navParameters,
                TrayConfiguration = trayConfiguration
            };
        }

        /// <summary>
        /// Install Now calls the update service on click; Close does nothing.
        /// </summary>
        private TrayNotificationParameters CreateForUpdateNotification(UpdateNotification notification)
        {
            var trayConfiguration = CreateTrayNotificationOptions(notification);
            var navParameters = new NavigationParameters
            {
                { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },
                { "notificationIcon", NotificationIcon.Warning },
                { "header", TranslationService.GetValue("UpdateAvailable") },
                { "body", TranslationService.GetValue("UpdateAvailableDescription") },
                { "buttonTextPrimary", TranslationService.GetValue("InstallNow") },
                { "buttonNamePrimary", "buttonInstallNow" },
                { "buttonActionPrimary", new Action(() => { _updateService.InstallNow(); }) },
                { "buttonTextSecondary", TranslationService.GetValue("Close") },
                { "buttonNameSecondary", "buttonClose" },
                { "buttonActionSecondary", new Action(() => { }) },
            };

            return new TrayNotificationParameters()
            {
                ViewName = "SimpleNotificationView",
                NavigationParameters = navParameters,
                TrayConfiguration = trayConfiguration
            };
        }

        /// <summary>
        /// Non-trial licences go to the renewal popup and trials to the buy popup. The same split
        /// decides auto-dismiss, which ShouldAutoDismissNotification allows only for non-trials.
        /// </summary>
        private TrayNotificationParameters CreateForLicenseExpiredNotification(LicenseExpiredNotification notification)
        {
            if (!notification.IsTrial)
            {
                return CreateForLicensedNotification(notification);
            }

            return CreateForTrialNotification(notification);
        }

        /// <summary>
        /// Create notification for a license that that has expired pr is about to expire.
        /// </summary>
        /// <param name="notification">Contains info for the notification.
        /// If the TimeRemaining is negative it means the license is already expired, otherwise the license will expire.
        /// </param>
        private TrayNotificationParameters CreateForLicensedNotification(LicenseExpiredNotification notification)
        {
            // Rounds the remaining time up to whole days: 2.1 days gives 3, 0.2 days gives 1, and
            // -0.5 days gives 0. That last case counts as expired because its milliseconds are
            // negative.
            var daysLeft = (int)Math.Ceiling(notification.TimeRemaining.TotalDays);
            // Expired means strictly negative. A remaining time of exactly zero is not expired,
            // yet it gives daysLeft 0.
            var isExpired = notification.TimeRemaining.TotalMilliseconds < 0;
            // The free-tab menu customization changes the title and description wording.
            var isFreeTab = _customizationService.GetCustomizations(CustomizableModule.MenuItems).Contains(CustomizationType.FreeTabMenuItem);
            var title = PelvaZo.UICommon.UiUtils.GetLicenseNotificationTitle(daysLeft, isExpired, isFreeTab);
            var description = PelvaZo.UICommon.UiUtils.GetLicenseNotificationDescription(isExpired, isFreeTab);
            // Names the analytics source that is sent with the renew click.
            var source = isExpired ? "SubscriptionExpiredNotification" : "SubscriptionExpiringNotification";
            // When renew is hidden, the primary button becomes a Close button with an action that
            // does nothing.
            var hideRenew = _customizationService.GetCustomizations(CustomizableModule.SettingsPageManagedClientFeatures)
                .Contains(CustomizationType.HideMySubscriptionRenew);

            var trayConfiguration = CreateTrayNotificationOptions(notification);

            if (_registryService.GetNotificationsOverrideCategoryEnabled())
            {
                trayConfiguration.OverrideCategory = "LicenseExpiredNotification";
            }

            // The icon is Error when the licence has expired or on the last day (daysLeft 0),
            // Warning otherwise; for example, 0.5 days left gives daysLeft 1 and a Warning icon.
            var navParameters = new NavigationParameters
            {
                { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },
                { "notificationIcon", isExpired || daysLeft == 0 ? NotificationIcon.Error : NotificationIcon.Warning },
                { "header", title },
                { "body", description },
                { "buttonTextPrimary", TranslationService.GetValue( hideRenew? "Close" : "RenewNow") },
                { "buttonNamePrimary", hideRenew? "buttonClose" : "buttonRenew" },
                { "buttonActionPrimary", new Action(() =>
                    {
                        // Matches the Close label chosen above: with renew hidden the click has no
                        // effect.
                        if (hideRenew) return;
                        // The renew link is resolved at click time from the customization list and
                        // the licence service's current RenewLink.
                        var customRenewLink = _customizationService.GetCustomizations(CustomizableModule.RenewMySubscription)
                            .GetCustomizedRenewLink(_licenseService.RenewLink);
                        // A non-empty link opens in the browser and logs a cart launch; an empty
                        // one falls back to the subscription modal in the main window. new Uri
                        // throws UriFormatException for text that is not an absolute URI.
                        if (!string.IsNullOrEmpty(customRenewLink))
                        {
                            _osFacilities.OpenUrl(new Uri(customRenewLink));
                            _amplitudeService.AddEvent("Launch Cart", new AmplitudeEventProperties { Source = $"{source}.buttonRenew", Url = customRenewLink });
                        }
                        else
                        {
                            _eventAggregator.GetEvent<MainWindowOpenRequested>().Publish(OpenReason.DeepLink, Enums.Enums.PrimaryModalType.MySubscription);
                        }
                    })
                }
            };
            
            return new TrayNotificationParameters()
            {
                ViewName = "SimpleNotificationView",
                NavigationParameters = navParameters,
                TrayConfiguration = trayConfiguration
            };
        }

        /// <summary>
        /// The Teams device-count menu customization gets its own expired text; every other setup
        /// gets the premium one.
        /// </summary>
        string TrialExpiredDescription()
        {
            if (_customizationService.GetCustomizations(CustomizableModule.MenuItems).Contains(CustomizationType.TeamsDeviceCountMenuItem))
            {
                return TranslationService.GetValue("TeamsTrialExpiredDescription");
            }
            return TranslationService.GetValue("PremiumTrialExpiredDescription");
        }
        
        /// <summary>
        /// Builds the trial popup: a title chosen from three time ranges, a Buy Now button that
        /// opens a cart URL, and a secondary button. That secondary button ends the trial when it
        /// has expired and does nothing while it is still expiring.
        /// </summary>
        private TrayNotificationParameters CreateForTrialNotification(LicenseExpiredNotification notification) 
        {
            bool isTeams = _customizationService.GetCustomizations(CustomizableModule.MenuItems).Contains(CustomizationType.TeamsDeviceCountMenuItem);
            // TotalHours is fractional, so 61 minutes counts as more than an hour and exactly 60
            // minutes does not.
            bool moreThanAnHour = notification.TimeRemaining.TotalHours > 1;
            bool trialExpired = notification.TimeRemaining.TotalMilliseconds < 0;

            // Worked example: 30 hours left gives TotalDays 1.25, rounded up to 2 in the days
            // title. 45 minutes, or exactly one hour, gives the less-than-an-hour title, and
            // negative time gives the expired title.
            var title = trialExpired
                ? TranslationService.GetValue("PremiumTrialExpiredTitle")
                : moreThanAnHour
                    ? string.Format(TranslationService.GetValue("PremiumTrialExpiresInDaysTitle"),
                        _solsalixService.ShortProductName, Math.Ceiling(notification.TimeRemaining.TotalDays))
                    : string.Format(TranslationService.GetValue("PremiumTrialExpiresInLessThanOneHourTitle"),
                        _solsalixService.ShortProductName);
            var description = trialExpired ? TrialExpiredDescription() : TranslationService.GetValue("PremiumTrialExpiresDescription");
            // The same key names the button, giving "buttonEndTrial" or "buttonMaybeLater", and it
            // also appears in the analytics source.
            var buttonTranslationKey = trialExpired ? "EndTrial" : "MaybeLater";
            var source = trialExpired ? "TrialExpiredNotification" : "TrialExpiringNotification";

            var trayConfiguration = CreateTrayNotificationOptions(notification);

            if (_registryService.GetNotificationsOverrideCategoryEnabled())
            {
                trayConfiguration.OverrideCategory = "LicenseExpiredNotification";
            }

            var navParameters = new NavigationParameters
            {
                { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },
                { "notificationIcon", NotificationIcon.Warning },
                { "header", title },
                { "body", description },
                { "buttonTextPrimary", TranslationService.GetValue("BuyNow") },
                { "buttonNamePrimary", "buttonBuyNow" },
                { "buttonActionPrimary", new Action(() =>
                    {
                        // The campaign comes from isTeams and trialExpired as captured when the
                        // popup was built, giving one of four campaign strings.
                        var buyNowExpired = isTeams ? "mb5-teams-notification-expired-trial" : "mb5-notification-expired-trial";
                        var buyNowNotExpired = isTeams ? "mb5-teams-notification-expiring-trial" : "mb5-notification-expiring-trial";
                        var buyNowCampaign = trialExpired ? buyNowExpired : buyNowNotExpired;
                        // The cart URL is built on click, and the analytics event records that URL
                        // along with the source.
                        var url = _cartUrlService.BuildBuyAppUrl(buyNowCampaign);
                        _osFacilities.OpenUrl(new Uri(url));
                        _amplitudeService.AddEvent("Launch Cart", new AmplitudeEventProperties { Source = $"{source}.buttonBuyNow", Url = url });
                    })
                },
                { "buttonTextSecondary", TranslationService.GetValue(buttonTranslationKey) },
                { "buttonNameSecondary", "button" + buttonTranslationKey },
                { "buttonActionSecondary", new Action(() =>
                    {
                        // Maybe Later has no effect. Only End Trial on an expired trial ends the
                        // LM_MB3 trial and logs a confirmation event.
                        if (trialExpired)
                        {
                            _licenseService.EndTrialV2(_LicenseModule.LM_MB3);
                            _amplitudeService.AddEvent("Confirm TrialExpired", new AmplitudeEventProperties { Source = $"{source}.button{buttonTranslationKey}" });
                        }
                    })
                }
            };

            return new TrayNotificationParameters()
            {
                ViewName = "SimpleNotificationView",
                NavigationParameters = navParameters,
                TrayConfiguration = trayConfiguration
            };
        }

        /// <summary>
        /// Builds a popup with two buttons. One opens the security advisor page on its This PC tab
        /// with no tamper check; the other opens the advisor settings page behind the
        /// notifications-area tamper check.
        /// </summary>
        private TrayNotificationParameters CreateForSAIssueNotification(SecurityAdvisorNotification notification)
        {
            var trayConfiguration = CreateTrayNotificationOptions(notification);
            var navParameters = new NavigationParameters
            {
                { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },
                { "notificationIcon", NotificationIcon.Warning },
                { "header", TranslationService.GetValue("SecurityAdvisorNotificationTitle") },
                { "body", TranslationService.GetValue("SAIssueNotificationDesc") },
                { "buttonTextPrimary", TranslationService.GetValue("CheckSA") },
                { "buttonNamePrimary", "buttonCheckSecurityAdvisor" },
                { "buttonActionPrimary", new Action(() => ShowSecurityAdvisorPageThisPCTab()) },
                { "buttonTextSecondary", TranslationService.GetValue("ManageSettings") },
                { "buttonNameSecondary", "buttonManageSettings" },
                { "buttonActionSecondary", new Action(() => ShowSettingsSAPage()) },
            };

            return new TrayNotificationParameters()
            {
                ViewName = "SimpleNotificationView",
                NavigationParameters = navParameters,
                TrayConfiguration = trayConfiguration
            };
        }

        /// <summary>
        /// Each listed lifecycle type replaces the parameter set with one that has an image, texts
        /// and a single button. A type not listed keeps the empty set created first, so the image
        /// view then receives no keys at all.
        /// </summary>
        private TrayNotificationParameters CreateForTrialLifecycleNotification(TrialLifecycleNotification notification)
        {
            var trayConfiguration = CreateTrayNotificationOptions(notification);

            if (_registryService.GetNotificationsOverrideCategoryEnabled())
            {
                trayConfiguration.OverrideCategory = "TrialLifecycleNotification";
            }

            var navParameters = new NavigationParameters();
            switch (notification.LifecycleNotificationType)
            {
                case LifecycleNotificationType.ScheduledScanOff:
                    navParameters = new NavigationParameters
                    {
                        { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },
                        { "notificationImage", NotificationImage.ScheduledScanOff },
                        { "header", TranslationService.GetValue("LifecycleScheduleScanTitle") },
                        { "body", TranslationService.GetValue("LifecycleScheduleScanDescription") },
                        { "buttonTextPrimary", TranslationService.GetValue("ScheduleScan") },
                        { "buttonNamePrimary", "buttonScheduleScan" },
                        { "buttonActionPrimary", new Action(() =>
                            {
                                // Opens the scanner modal on the scheduler tab.
                                _eventAggregator.GetEvent<MainWindowOpenRequested>().Publish(OpenReason.DeepLink, Enums.Enums.PrimaryModalType.Scanner, new NavigationParameters { { "tab", Enums.Enums.ScannerTab.ScanScheduler } });
                            })
                        },
                    };
                    break;
                case LifecycleNotificationType.VPNOff:
                    navParameters = new NavigationParameters
                    {
                        { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },
                        { "notificationImage", NotificationImage.TryVPN },
                        { "header", TranslationService.GetValue("LifecycleVPNTitle") },
                        { "body", TranslationService.GetValue("LifecycleVPNDescription") },
                        { "buttonTextPrimary", TranslationService.GetValue("CheckItOut") },
                        { "buttonNamePrimary", "buttonCheckItOut" },
                        { "buttonActionPrimary", new Action(() =>
                            {
                                _eventAggregator.GetEvent<MainWindowOpenRequested>().Publish(OpenReason.DeepLink, Enums.Enums.PrimaryModalType.VPNPanel);
                            })
                        },
                    };
                    break;
                case LifecycleNotificationType.RTPTurnedOff:
                    navParameters = new NavigationParameters
                    {
                        { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },
                        { "notificationImage", NotificationImage.RtpWarning },
                        { "header", TranslationService.GetValue("LifecycleRTPTitle") },
                        { "body", TranslationService.GetValue("LifecycleRTPDescription") },
                        { "buttonTextPrimary", TranslationService.GetValue("LearnMore")},
                        { "buttonNamePrimary", "buttonLearnMore" },
                        { "buttonActionPrimary", new Action(() =>
                            {
                                _eventAggregator.GetEvent<MainWindowOpenRequested>().Publish(OpenReason.DeepLink, Enums.Enums.PrimaryModalType.RealTimeProtection);
                            })
                        },
                    };
                    break;
                case LifecycleNotificationType.SettingsExploration:
                    navParameters = new NavigationParameters
                    {
                        { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },
                        { "notificationImage", NotificationImage.SettingsTrial },
                        { "header", TranslationService.GetValue("LifecycleSettingsTitle") },
                        { "body", TranslationService.GetValue("LifecycleSettingsDescription") },
                        { "buttonTextPrimary", TranslationService.GetValue("ExploreSettings") },
                        { "buttonNamePrimary", "buttonExploreSettings" },
                        { "buttonActionPrimary", new Action(() =>
                            {
                                // Uses PrimaryModalType.None with a ShowSettingsPage parameter to
                                // open the general antivirus settings without a modal.
                                _eventAggregator.GetEvent<MainWindowOpenRequested>()
                                    .Publish(OpenReason.DeepLink, Enums.Enums.PrimaryModalType.None, new NavigationParameters { { "ShowSettingsPage", SettingsPage.AntivirusSettingsGeneral } });
                            }) 
                        },
                    };
                    break;
                case LifecycleNotificationType.SettingsProtectionStats:
                    navParameters = new NavigationParameters
                    {
                        { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },
                        { "notificationImage", NotificationImage.Stats },
                        { "header", TranslationService.GetValue("LifecycleSecurityStatsTitle") },
                        { "body", TranslationService.GetValue("LifecycleSecurityStatsDescription") },
                        { "buttonTextPrimary", TranslationService.GetValue("CheckItOut")},
                        { "buttonNamePrimary", "buttonCheckItOut" },
                        { "buttonActionPrimary", new Action(() =>
                            {
                                // Opens the detection overview tab with GlobalStats set to true.
                                _eventAggregator.GetEvent<MainWindowOpenRequested>()
                                    .Publish(
                                        OpenReason.DeepLink,
                                        Enums.Enums.PrimaryModalType.DetectionHistory,
                                        new NavigationParameters
                                        {
                                            { "tab", Enums.Enums.DetectionHistoryTab.DetectionOverview },
                                            { "GlobalStats", true }
                                        });
                            }) 
                        },
                    };
                    break;

                case LifecycleNotificationType.MillionBlocksPerDay:
                    navParameters = new NavigationParameters
                    {
                        { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },
                        { "notificationImage", NotificationImage.MegaBlock },
                        { "header", TranslationService.GetValue("LifecycleMilionBlocksPerDayTitle") },
                        { "body", TranslationService.GetValue("LifecycleMilionBlocksPerDayDescription") },
                        { "buttonTextPrimary", TranslationService.GetValue("BuyNow") },
                        { "buttonNamePrimary", "buttonBuyNow" },
                        { "buttonActionPrimary", new Action(() =>
                            {
                                // Uses a fixed campaign string for this lifecycle step, and the
                                // analytics source is built from RootTelemetry.
                                var url = _cartUrlService.BuildBuyAppUrl("mb5-notification-noisycricket-day8");
                                _osFacilities.OpenUrl(new Uri(url));
                                _amplitudeService.AddEvent("Launch Cart", new AmplitudeEventProperties { Source = $"{notification.RootTelemetry}.buttonBuyNow", Url = url });
                            }) 
                        },
                    };
                    break;
            }
            return new TrayNotificationParameters()
            {
                ViewName = "ImageNotificationView",
                NavigationParameters = navParameters,
                TrayConfiguration = trayConfiguration
            };
        }

        /// <summary>
        /// Offers a one-click custom scan of the downloads folder, then opens the scanner so the
        /// user can watch it.
        /// </summary>
        private TrayNotificationParameters CreateForScanNewDownloadsNotification(ScanNewDownloadsNotification notification)
        {
            var trayConfiguration = CreateTrayNotificationOptions(notification);
            var navParameters = new NavigationParameters
            {
                { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },
                { "notificationIcon", NotificationIcon.Warning },
                { "header", TranslationService.GetValue("ScanNewDownloadsNotificationTitle") },
                { "body", TranslationService.GetValue("ScanNewDownloadsNotificationDescription") },
                { "buttonNamePrimary", "buttonStartScan" },
                { "buttonTextPrimary", TranslationService.GetValue("StartScan") },
                { "buttonActionPrimary", new Action(() =>
                    {
                        // The scan-start event is logged before the scan is set up, so it is
                        // already recorded if a later step throws.
                        _amplitudeService.AddEvent("Start Scan", new AmplitudeEventProperties { Source = $"{notification.RootTelemetry}.buttonStartScan", ScanTrigger = "manual", ScanType = "custom" });
                        var scanParameters = _scanService.GetScanParameters(_ScanType.ST_CUSTOM);
                        // Clears the memory, registry, startup and extra areas of the custom scan
                        // defaults, then adds the downloads folder as the scan path.
                        scanParameters.ScanMemory = false;
                        scanParameters.ScanRegistry = false;
                        scanParameters.ScanStartup = false;
                        scanParameters.ScanExtra = false;
                        scanParameters.AddCustomScanPath(_osFacilities.GetDownloadsFolderLocation());
                        _scanService.StartScan(scanParameters);

                        // The scanner modal opens only after the scan has been requested.
                        _eventAggregator.GetEvent<MainWindowOpenRequested>().Publish(OpenReason.DeepLink, Enums.Enums.PrimaryModalType.Scanner);
                    })
                },
            };

            return new TrayNotificationParameters
            {
                ViewName = "ScanNewDownloadsNotificationView",
                NavigationParameters = navParameters,
                TrayConfiguration = trayConfiguration,
            };
        }

        /// <summary>
        /// Get Started opens the TrialReset secondary modal and passes RootTelemetry along as
        /// navigationSource.
        /// </summary>
        private TrayNotificationParameters CreateForTrialResetNotification(TrialResetNotification notification)
        {
            var trayConfiguration = CreateTrayNotificationOptions(notification);
            var navParameters = new NavigationParameters
            {
                { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },
                { "notificationImage", NotificationImage.TrialReset },
                { "header", TranslationService.GetValue("TrialReset") },
                { "body", TranslationService.GetValue("TrialResetDescription") },
                { "buttonTextPrimary", TranslationService.GetValue("Getstarted") },
                { "buttonNamePrimary", "buttonGetStarted" },
                { "buttonActionPrimary", new Action(() =>
                    {
                        _eventAggregator.GetEvent<MainWindowOpenRequested>().Publish(OpenReason.DeepLink, Enums.Enums.SecondaryModalType.TrialReset, new NavigationParameters { { "navigationSource", notification.RootTelemetry } });
                    })
                },
            };

            return new TrayNotificationParameters()
            {
                ViewName = "ImageNotificationView",
                NavigationParameters = navParameters,
                TrayConfiguration = trayConfiguration
            };
        }

        /// <summary>
        /// Three translated items reach the view as a list under details. Learn More and the close
        /// action both mark the notification read, and this popup never auto-dismisses.
        /// </summary>
        private TrayNotificationParameters CreateWelcomeToMb5Notification(WelcomeToMb5Notification notification)
        {
            var trayConfiguration = CreateTrayNotificationOptions(notification);
            var details = new List<string>()
            {
                TranslationService.GetValue("WelcomeToMb5NotificationBodyItem1"),
                TranslationService.GetValue("WelcomeToMb5NotificationBodyItem2"),
                TranslationService.GetValue("WelcomeToMb5NotificationBodyItem3")
            };
            var navParameters = new NavigationParameters
            {
                { "telemetryEventProperties", notification.ToNotificationTelemetryEventProperties() },
                { "header", TranslationService.GetValue("WelcomeToTheNewDraberia") },
                { "buttonTextPrimary", TranslationService.GetValue("LearnMore") },
                { "details", details },
                { "automationID", "WelcomeToMb5Notification" },
                { "buttonNamePrimary", "buttonLearnMore" },
                { "buttonActionPrimary", new Action(() =>
                    {
                        _notificationsManager.MarkAsRead(notification.ID);

                        // Marks the item read before opening the tertiary welcome modal.
                        _eventAggregator.GetEvent<MainWindowOpenRequested>().Publish(OpenReason.DeepLink, Enums.Enums.TertiaryModalType.WelcomeToMb5);

                    }) 
                },
                { "buttonActionClose", new Action(() =>
                    {
                        _notificationsManager.MarkAsRead(notification.ID);
                    })
                },
            };

            return new TrayNotificationParameters()
            {
                ViewName = "WelcomeToMb5NotificationView",
                NavigationParameters = navParameters,
                TrayConfiguration = trayConfiguration
            };
        }

        /// <summary>
        /// The view name comes from the message's Configuration, so the message itself decides
        /// which view the tray loads. The only parameters are the template found by the target
        /// service and the message.
        /// </summary>
        private TrayNotificationParameters CreateIrisNotification(IrisNotification notification)
        {
            var message = notification.Message;

            _irisTargetService.TryGetTemplateFromMessage(message, out var template);

            var trayConfiguration = CreateTrayNotificationOptions(notification);
            var navParameters = new NavigationParameters
            {
                { "template", template },
                { "message", message }
            };

            return new TrayNotificationParameters()
            {
                ViewName = message.Configuration,
                NavigationParameters = navParameters,
                TrayConfiguration = trayConfiguration
            };
        }
        #endregion

        #region Actions

        /// <summary>
        /// Opens the allow list tab of detection history only when TamperProtectionLock returns
        /// false for the AllowList area.
        /// </summary>
        private void ShowAllowList()
        {
            if (!TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)TamperProtectionArea.AllowList))
            {
                _eventAggregator.GetEvent<MainWindowOpenRequested>().Publish(OpenReason.DeepLink,
                     Enums.Enums.PrimaryModalType.DetectionHistory,
                     new NavigationParameters { { "tab", Enums.Enums.DetectionHistoryTab.AllowList } });
            }
        }

        /// <summary>
        /// The ARW, RTP and quarantine popups all use this action; it opens the quarantined items
        /// tab only when the Quarantine tamper check returns false.
        /// </summary>
        private void ShowQuarantinedItems()
        {
            if (!TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)TamperProtectionAreaMask.Quarantine))
            {
                _eventAggregator.GetEvent<MainWindowOpenRequested>().Publish(OpenReason.DeepLink,
                     Enums.Enums.PrimaryModalType.DetectionHistory,
                     new NavigationParameters { { "tab", Enums.Enums.DetectionHistoryTab.QuarantinedItems } });
            }
        }

        /// <summary>
        /// Uses the payload form of Publish so it can pass ShowSettingsPage without a modal type.
        /// </summary>
        private void ShowSettingsVpnPage()
        {
            if (!TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)TamperProtectionArea.PreferencesVPN))
            {
                _eventAggregator.GetEvent<MainWindowOpenRequested>().Publish(new MainWindowNavigationPayload { OpenReason = OpenReason.DeepLink, NavigationParameters = new NavigationParameters { {"ShowSettingsPage", SettingsPage.VirtualPrivateNetworkSettings} } });
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Every builder starts from these options. Guid.Parse throws if ID is null or not GUID
        /// text, so a bad ID fails the whole Create call. For example, a CloseNotifyTimeout of 0
        /// gives AutoDismiss false and TimeoutDuration 0 for every notification.
        /// </summary>
        private TrayNotificationOptions CreateTrayNotificationOptions(IRawNotification notification)
        {
            return new TrayNotificationOptions
            {
                Id = Guid.Parse(notification.ID),
                AutoDismiss = UserAllowedAutoDismiss && ShouldAutoDismissNotification(notification),
                TimeoutDuration = TimeoutDuration
            };
        }

        /// <summary>
        /// Types mapped to false stay until the user acts. Scan notices auto-dismiss only when
        /// there are no detections, and licence notices only for non-trials. Every other type,
        /// listed or not, returns true.
        /// </summary>
        private bool ShouldAutoDismissNotification(IRawNotification notification) => notification switch
        {
            RebootNotification _ => false,
            SupportToolNotification _ => false,
            ScanNotification sn => !sn.HasDetections,
            RtpActionPromptedNotification _ => false,
            MwacActionPromptedNotification _ => false,
            LicenseExpiredNotification le => !le.IsTrial,
            WelcomeToMb5Notification _ => false,
            _ => true
        };

        /// <summary>
        /// Starts each of the four protection layers that is off. A password is asked for only when
        /// the time lock and the hardening area lock both hold and at least one layer is off. The
        /// dialog callback clears locked on OK; any other result leaves locked set, and the method
        /// returns without changes.
        /// </summary>
        void ToggleRtpProtection()
        {
            var tpPolicies = _policiesService.ProtectedAreas;
            bool tpLockActivated = TamperProtectionUtils.IsTamperAreaLock((uint)TamperProtectionArea.PreferencesHardening, tpPolicies);
            // Worked case: time lock true, hardening lock true, and only web protection off make
            // locked true. The dialog shows, and on OK only the web service is started.
            bool locked = TamperProtectionUtils.TimeLock() && tpLockActivated
                && (MalwareProtectionDisabled || RansomwareProtectionDisabled || ExploitProtectionDisabled || WebProtectionDisabled);
            if (locked)
            {
                // The callback runs when the password dialog closes, and only ButtonResult.OK
                // unlocks.
                _dialogService.ShowDialog("TamperProtectionPasswordDialog", null, r =>
                {
                    if (r.Result == ButtonResult.OK)
                    { locked = false; }
                });
            }

            if (locked) return;

            // Each layer's state is read again at this point, so a layer that is already back on
            // is not started a second time.
            if (MalwareProtectionDisabled) _rtpService.StartProtection();
            if (RansomwareProtectionDisabled) _arwService.StartProtection();
            if (ExploitProtectionDisabled) _aeService.StartProtection();
            if (WebProtectionDisabled) _mwacService.StartProtection();
        }

        /// <summary>
        /// Guarded by the PreferencesHardening area, the same area ToggleRtpProtection checks.
        /// </summary>
        private void ShowSettingsRealTimeProtectionPage()
        {
            if (!TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)TamperProtectionArea.PreferencesHardening))
            {
                _eventAggregator.GetEvent<MainWindowOpenRequested>().Publish(new MainWindowNavigationPayload { OpenReason = OpenReason.DeepLink, NavigationParameters = new NavigationParameters { { "ShowSettingsPage", SettingsPage.AntivirusSettingsRealtimeProtection } } });
            }
        }

        /// <summary>
        /// Runs no tamper check; the source parameter tells the advisor page that the request came
        /// from this notification.
        /// </summary>
        private void ShowSecurityAdvisorPageThisPCTab()
        {
            _eventAggregator.GetEvent<MainWindowOpenRequested>().Publish(OpenReason.DeepLink, Enums.Enums.PrimaryModalType.SecurityAdvisor, new NavigationParameters { { "tab", Enums.Enums.SecurityAdvisorTab.ThisPc }, { "source", "trustedAdvisorNotification" } });
        }

        /// <summary>
        /// The advisor settings page is guarded by the PreferencesNotifications area.
        /// </summary>
        private void ShowSettingsSAPage()
        {
            if (!TamperProtectionUtils.TamperProtectionLock(_policiesService, _dialogService, (uint)TamperProtectionArea.PreferencesNotifications))
            {
                _eventAggregator.GetEvent<MainWindowOpenRequested>().Publish(new MainWindowNavigationPayload { OpenReason = OpenReason.DeepLink, NavigationParameters = new NavigationParameters { { "ShowSettingsPage", SettingsPage.SecurityAdvisor } } });
            }
        }
        #endregion
    }
}
