/*
 * Enumerations shared by the UI, nested in one static class so that files bring them in with using
 * static PelvaZo.Enums.Enums and name the members directly. Several of them drive navigation by
 * name: a modal-type member plus "View" is the key RegisterViewTypes registers, so renaming a
 * member means renaming its registration too. Members without explicit values count up from 0 in
 * declaration order, so the first member is each enum's default.
 */
namespace PelvaZo.Enums
{
    public static class Enums
    {
        public enum CheckForUpdatesState
        {
            /// <summary>
            /// Checking is 0 and UpdateFailure is 12. Inserting a member shifts the value of every
            /// member after it.
            /// </summary>
            Checking,
            UpToDate,
            NewVersionAvailable,
            Downloading,
            Installing,
            UpdateInProgress,
            ReadyToInstall,
            PendingQuarantine,
            ScanInProgress,
            RestartRequired,
            AfterRestart,
            UpdateComplete,
            UpdateFailure
        }

        /// <summary>Tabs of the detection history panel; the values are the tab indexes.</summary>
        public enum DetectionHistoryTab
        {
            /// <summary>
            /// Explicit values keep each tab bound to its index even if the members are reordered;
            /// a fifth tab would take 4.
            /// </summary>
            QuarantinedItems = 0,
            AllowList = 1,
            History = 2,
            DetectionOverview = 3
        }

        /// <summary>Process exit codes of the UI.</summary>
        public enum ExitCodes
        {
            /// <summary>
            /// Starting at 1 leaves 0, the value of default(ExitCodes), without a name.
            /// ExitUIRequested publishes these values.
            /// </summary>
            UpdateInProgress = 1,
            PELVAZORecycle = 2,
            DisplayUpgradeProgress = 3
        }

        /// <summary>
        /// Notifications the TriggerNotification automation command can raise, one per notification
        /// kind; constructors opt in with AutomationNotificationTargetAttribute.
        /// </summary>
        public enum NotificationAutomationTarget
        {
            /// <summary>
            /// NotificationAutomationEvent pairs one of these members with the AutomationCommand
            /// that asked for it.
            /// </summary>
            ArwThreat,
            ExploitBlocked,
            Iris,
            LicenseExpired,
            MassUnquarantineCompleted,
            MwacActionPrompted,
            ProtectionDisabled,
            QuarantineItemAdded,
            Reboot,
            RtpActionPrompted,
            RtpThreat,
            Scan,
            ScanNewDownloads,
            ScanReminder,
            SecurityAdvisor,
            SupportTool,
            TrialLifecycle,
            TrialReset,
            Update,
            VpnAutoConnect,
            VpnConnection,
            VpnReconnectFromPause,
            WebsiteBlocked,
            WelcomeToMb5
        }

        public enum OBDERIOThreatCategory
        {
            /// <summary>
            /// Implicit values run from 0 here to 16 for MalTypeBruteForce.
            /// </summary>
            MalTypeMalware,
            MalTypeAdware,
            MalTypePUP,
            MalTypeSpyware,
            MalTypeTrojan,
            MalTypeWorm,
            MalTypeRansomware,
            MalTypeRiskware,
            MalTypeHijack,
            MalTypeFraud,
            MalTypeSpam,
            MalTypePharming,
            MalTypeBlacklisted,
            MalTypeMalvertise,
            MalTypeDNSBotnet,
            MalTypeDNSExploit,
            MalTypeBruteForce
        }

        /// <summary>The member name plus "View" is the view shown in the primary modal region.</summary>
        public enum PrimaryModalType
        {
            /// <summary>
            /// None is 0, so an unset PrimaryModalType field reads as None.
            /// </summary>
            None,
            About,
            AdvancedExploitProtectionSettings,
            AllowList,
            /// <summary>
            /// DetectionHistory, like EventLog, reaches DetectionHistoryPanelView through an extra
            /// registration name. DetectionHistoryPanel reaches the same view by its default name.
            /// </summary>
            DetectionHistory,
            DetectionHistoryPanel,
            DeviceSummary,
            EventLog,
            Help,
            MySubscription,
            Notifications,
            PlayMode,
            ProtectedApplications,
            RealTimeProtection,
            Scanner,
            SecurityAdvisor,
            TamperProtection,
            VPNConnectionRules_Bypass,
            VPNConnectionRules_Require,
            VPNPanel
        }

        /// <summary>Overall real-time protection state shown on the dashboard card and panel.</summary>
        public enum RtpStatus
        {
            /// <summary>
            /// Unlicensed is 0 and is therefore the default of an unset RtpStatus.
            /// </summary>
            Unlicensed,
            AllOn,
            SomeOff,
            AllOff
        }

        public enum ScannerTab
        {
            ScanStatus,
            ScanReports,
            ScanScheduler
        }

        /// <summary>The member name plus "View" is the view shown in the secondary modal region.</summary>
        public enum SecondaryModalType
        {
            /// <summary>
            /// Several members share one page. RegisterViewTypes adds each member's name plus
            /// "View" as another key for that page; for example, GoPremium gives "GoPremiumView",
            /// which opens UpgradeToPremiumView.
            /// </summary>
            ActivateLicenseKeyOrMBCode,
            ActivateSubscription,
            /// <summary>
            /// The member already ends in View, so its navigation key is "ActivationKeyViewView",
            /// which is registered to ActivateLicenseKeyOrMBCodeView.
            /// </summary>
            ActivationKeyView,
            ActivationResult,
            AddAlternativeDNS,
            AddSeat,
            AddVPNConnectionRule,
            AdvancedScanner,
            AllowList_EditFileFolderExclusion,
            AllowList_EditIpDomainExclusion,
            AllowList_EditProcessExclusion,
            AllowList_EditProtectionLayerException,
            AllowList_SelectType,
            CheckAccount,
            CheckForUpdates,
            ConfigureCustomScan,
            DraberiaPremium,
            FreeTrialMiniWizard,
            FreeTrialV2,
            GoPremium,
            HearLatestCybersecurity,
            IsLMLimited,
            OnboardingOverlay,
            Premium,
            PremiumUpsell,
            PurchaseOnlineLicense,
            RTPReport,
            SELTANIAConfirmation,
            ScanReport,
            ScheduleScan,
            ScheduleScanConfigure,
            ScheduleScanTimeDate,
            SelectOS,
            /// <summary>
            /// Its key "ServiceNotRespondingDialogView" opens the ServiceNotRespondingDialog type
            /// as a page. The same type is also registered as a dialog.
            /// </summary>
            ServiceNotRespondingDialog,
            SilentActivationError,
            SubscriptionExpiration,
            SubscriptionExpired,
            TamperProtectionSetPassword,
            TrialExpiration,
            TrialReset,
            TryMBPremiumFor14Days,
            UpdateSeats,
            UpgradePremiumModal,
            UpgradeSubscriptionInMyAccount,
            Upsell,
            Verify2FA,
            WelcomeToPremiumTrial,
            WelcomeTutorial
        }

        public enum SecurityAdvisorTab
        {
            ThisPc,
            OtherDevices
        }

        /// <summary>The member name plus "View" is the view shown in the tertiary modal region.</summary>
        public enum TertiaryModalType
        {
            /// <summary>
            /// This is the sole member. Its key "WelcomeToMb5View" is the view type's own name, so
            /// no extra registration is needed.
            /// </summary>
            WelcomeToMb5
        }
    }
}
