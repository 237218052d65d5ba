/*
 * Registers with the Prism container every view the UI navigates to and every dialog it opens.
 * RegisterViews only checks that WPF's Application type can be found and, if so, hands the work to
 * RegisterViewTypes; either way it returns the registry so calls can chain. Region navigation
 * looks views up by string key. That key is the view's class name unless a name is given, and for
 * the modal regions it is the modal enum member plus "View", which is why one page is often
 * registered under several keys. Dialogs get their own string keys and a shared host window.
 */
using System.Runtime.CompilerServices;
using PelvaZo.Dialogs;
using PelvaZo.TrayNotifications.ViewModels;
using PelvaZo.ViewModels;
using PelvaZo.ViewModels.Notifications;
using PelvaZo.Views;
using Prism.Ioc;

namespace PelvaZo.Extensions
{
    public static partial class ContainerRegistryExtensions
    {
        /// <summary>
        /// The views the code navigates to and the dialogs it opens, under the names it uses. Where
        /// WPF cannot load (the test host) nothing is registered, as every view type derives from it.
        /// </summary>
        public static IContainerRegistry RegisterViews(this IContainerRegistry containerRegistry)
        {
            // Type.GetType returns null rather than throwing when the type cannot be found, so a
            // host without PresentationFramework skips registration instead of failing.
            if (Type.GetType("System.Windows.Application, PresentationFramework") != null)
            {
                RegisterViewTypes(containerRegistry);
            }
            // The registry is returned in both branches so that callers can chain further
            // registrations.
            return containerRegistry;
        }

        /// <summary>
        /// A view registered without a view model gets PelvaZo.ViewModels.{Name}Model by convention,
        /// or none. Kept out of RegisterViews so that the JIT only meets WPF types once WPF is there.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RegisterViewTypes(IContainerRegistry containerRegistry)
        {
            // Main window regions and the dashboards.
            containerRegistry.RegisterForNavigation<MainHeaderView>();
            // With no name argument, Prism registers the view under its class name, here
            // "MainNavigationBarView", which is the string that region navigation must request.
            containerRegistry.RegisterForNavigation<MainNavigationBarView>();
            containerRegistry.RegisterForNavigation<DashboardView>();
            containerRegistry.RegisterForNavigation<DashboardWithBlogView>();
            containerRegistry.RegisterForNavigation<DashboardTeamsView>();
            containerRegistry.RegisterForNavigation<ClassicDashboardView>();
            containerRegistry.RegisterForNavigation<ClassicDashboardNotificationAreaView>();
            // Classic cards name their view models explicitly, reusing ScannerCardViewModel and
            // the others. A classic card and its newer counterpart therefore run the same
            // view-model type instead of a convention-derived Classic-prefixed one.
            containerRegistry.RegisterForNavigation<ClassicScannerCardView, ScannerCardViewModel>();
            containerRegistry.RegisterForNavigation<ClassicRealTimeProtectionCardView, RealTimeProtectionCardViewModel>();
            containerRegistry.RegisterForNavigation<ClassicDetectionHistoryCardView, DetectionHistoryCardViewModel>();
            containerRegistry.RegisterForNavigation<ClassicVPNCardView, VPNCardViewModel>();
            containerRegistry.RegisterForNavigation<ClassicSecurityAdvisorOtherDevicesCardView, SecurityAdvisorOtherDevicesCardViewModel>();
            // No view model is given, so the naming convention applies: ScannerCardView gets
            // PelvaZo.ViewModels.ScannerCardViewModel, the same type the classic scanner card is
            // paired with explicitly.
            containerRegistry.RegisterForNavigation<ScannerCardView>();
            containerRegistry.RegisterForNavigation<RealTimeProtectionCardView>();
            containerRegistry.RegisterForNavigation<DetectionHistoryCardView>();
            containerRegistry.RegisterForNavigation<VPNCardView>();
            containerRegistry.RegisterForNavigation<SecurityAdvisorCardView>();
            containerRegistry.RegisterForNavigation<SecurityAdvisorOtherDevicesCardView>();
            containerRegistry.RegisterForNavigation<LearnView>();

            // Settings and its pages (SettingsRegion).
            containerRegistry.RegisterForNavigation<SettingsView>();
            // Each page gets its view model by the naming convention; a page whose view model
            // breaks the {Name}Model pattern needs an explicit pair like the classic cards.
            containerRegistry.RegisterForNavigation<GeneralSettingsView>();
            containerRegistry.RegisterForNavigation<ScanAndDetectionsSettingsView>();
            containerRegistry.RegisterForNavigation<ProtectionSettingsView>();
            containerRegistry.RegisterForNavigation<VPNSettingsView>();
            containerRegistry.RegisterForNavigation<NotificationSettingsView>();

            // Primary modals ("{PrimaryModalType}View").
            containerRegistry.RegisterForNavigation<AboutView>();
            containerRegistry.RegisterForNavigation<AdvancedExploitProtectionSettingsView>();
            containerRegistry.RegisterForNavigation<AllowListView>();
            // PrimaryModalType.DetectionHistory and EventLog open the tabbed panel on the tab its "tab" parameter names.
            containerRegistry.RegisterForNavigation<DetectionHistoryPanelView>("DetectionHistoryView");
            containerRegistry.RegisterForNavigation<DetectionHistoryPanelView>("EventLogView");
            containerRegistry.RegisterForNavigation<DetectionHistoryPanelView>();
            containerRegistry.RegisterForNavigation<DeviceSummaryView>();
            containerRegistry.RegisterForNavigation<HelpView>();
            containerRegistry.RegisterForNavigation<MySubscriptionView>();
            // The explicit pair names NotificationsViewModel directly rather than relying on the
            // PelvaZo.ViewModels convention.
            containerRegistry.RegisterForNavigation<NotificationsView, NotificationsViewModel>();
            containerRegistry.RegisterForNavigation<PlayModeView>();
            containerRegistry.RegisterForNavigation<ProtectedApplicationsView>();
            containerRegistry.RegisterForNavigation<ProtectApplicationView>();
            containerRegistry.RegisterForNavigation<RealTimeProtectionView>();
            containerRegistry.RegisterForNavigation<ScannerView>();
            containerRegistry.RegisterForNavigation<SecurityAdvisorView>();
            containerRegistry.RegisterForNavigation<TamperProtectionView>();
            containerRegistry.RegisterForNavigation<VPNConnectionRulesView>();
            containerRegistry.RegisterForNavigation<VPNPanelView>();

            // Scanner pages (ScannerContentRegion, IrisScannerDrawerContentRegion).
            containerRegistry.RegisterForNavigation<ScanSelectView>();
            containerRegistry.RegisterForNavigation<ScanProgressView>();
            containerRegistry.RegisterForNavigation<ScanResultsView>();
            containerRegistry.RegisterForNavigation<ScanThreatsView>();
            containerRegistry.RegisterForNavigation<ScanSchedulerView>();
            containerRegistry.RegisterForNavigation<ScanReportsView>();
            containerRegistry.RegisterForNavigation<ScanDetectionsView>();
            containerRegistry.RegisterForNavigation<ScanSummaryIrisTemplateView>();

            // Detection history pages (DetectionHistoryContentRegion).
            containerRegistry.RegisterForNavigation<QuarantinedItemsView>();
            // The DetectionHistoryView type takes the key "DetectionHistoryPageView" because
            // "DetectionHistoryView" already opens the panel. Registering it under its default
            // name would collide with that key.
            containerRegistry.RegisterForNavigation<DetectionHistoryView>("DetectionHistoryPageView");
            containerRegistry.RegisterForNavigation<DetectionOverviewView>();

            // Security advisor pages (SecurityAdvisorTabContentRegion, SecurityAdvisorDetailsRegion).
            containerRegistry.RegisterForNavigation<SecurityAdvisorThisPcView>();
            containerRegistry.RegisterForNavigation<SecurityAdvisorOtherDevicesView>();
            containerRegistry.RegisterForNavigation<SecurityAdvisorDetailsView>();

            // VPN pages (VPNServerSelectionRegion).
            containerRegistry.RegisterForNavigation<VPNServerSelectionView>();
            containerRegistry.RegisterForNavigation<BuyVPNView>();

            // Secondary and tertiary modals ("{SecondaryModalType}View"); several types share a page.
            containerRegistry.RegisterForNavigation<ActivateLicenseKeyOrMBCodeView>();
            containerRegistry.RegisterForNavigation<ActivateLicenseKeyOrMBCodeView>("ActivationKeyViewView");
            containerRegistry.RegisterForNavigation<ActivateLicenseKeyOrMBCodeView>("IsLMLimitedView");
            containerRegistry.RegisterForNavigation<ActivateSubscriptionView>();
            // The CheckAccount modal type opens the subscription activation page.
            containerRegistry.RegisterForNavigation<ActivateSubscriptionView>("CheckAccountView");
            containerRegistry.RegisterForNavigation<ActivationResultView>();
            // OnboardingOverlay and SilentActivationError both open the activation result page.
            containerRegistry.RegisterForNavigation<ActivationResultView>("OnboardingOverlayView");
            containerRegistry.RegisterForNavigation<ActivationResultView>("SilentActivationErrorView");
            containerRegistry.RegisterForNavigation<AlternateDNSView>();
            // The AddAlternativeDNS modal type reaches AlternateDNSView only through this extra
            // key, because the class name differs from the member name.
            containerRegistry.RegisterForNavigation<AlternateDNSView>("AddAlternativeDNSView");
            containerRegistry.RegisterForNavigation<BuyMoreDevicesView>();
            // AddSeat and UpdateSeats both open BuyMoreDevicesView.
            containerRegistry.RegisterForNavigation<BuyMoreDevicesView>("AddSeatView");
            containerRegistry.RegisterForNavigation<BuyMoreDevicesView>("UpdateSeatsView");
            containerRegistry.RegisterForNavigation<AddVPNConnectionRuleView>();
            containerRegistry.RegisterForNavigation<AdvancedScannerView>();
            containerRegistry.RegisterForNavigation<ConfigureCustomScanView>();
            containerRegistry.RegisterForNavigation<AllowList_SelectTypeView>();
            containerRegistry.RegisterForNavigation<AllowList_AddFileOrFolderView>();
            // Each AllowList add page doubles as its matching edit modal; for example,
            // AllowList_EditFileFolderExclusion opens AllowList_AddFileOrFolderView.
            containerRegistry.RegisterForNavigation<AllowList_AddFileOrFolderView>("AllowList_EditFileFolderExclusionView");
            containerRegistry.RegisterForNavigation<AllowList_AddWebsiteView>();
            containerRegistry.RegisterForNavigation<AllowList_AddWebsiteView>("AllowList_EditIpDomainExclusionView");
            containerRegistry.RegisterForNavigation<AllowList_AddApplicationView>();
            containerRegistry.RegisterForNavigation<AllowList_AddApplicationView>("AllowList_EditProcessExclusionView");
            containerRegistry.RegisterForNavigation<AllowList_AddPreviouslyDetectedExploitView>();
            containerRegistry.RegisterForNavigation<AllowList_AddPreviouslyDetectedExploitView>("AllowList_EditProtectionLayerExceptionView");
            containerRegistry.RegisterForNavigation<CheckForUpdatesView>();
            containerRegistry.RegisterForNavigation<DraberiaPremiumView>();
            containerRegistry.RegisterForNavigation<DownloadDraberiaView>();
            containerRegistry.RegisterForNavigation<FinishAccountSetupView>();
            containerRegistry.RegisterForNavigation<GenerateMBCodeView>();
            containerRegistry.RegisterForNavigation<HearLatestCybersecurityView>();
            containerRegistry.RegisterForNavigation<RTPReportView>();
            containerRegistry.RegisterForNavigation<SELTANIAConfirmationView>();
            containerRegistry.RegisterForNavigation<ScanReportView>();
            containerRegistry.RegisterForNavigation<ScheduleScanView>();
            containerRegistry.RegisterForNavigation<ScheduleScanConfigureView>();
            containerRegistry.RegisterForNavigation<ScheduleScanTimeDateView>();
            containerRegistry.RegisterForNavigation<SelectOSView>();
            containerRegistry.RegisterForNavigation<SubscriptionExpirationView>();
            containerRegistry.RegisterForNavigation<SubscriptionExpiredView>();
            containerRegistry.RegisterForNavigation<TamperProtectionSetPasswordView>();
            containerRegistry.RegisterForNavigation<TrialExpirationView>();
            containerRegistry.RegisterForNavigation<UpgradeSubscriptionInMyAccountView>();
            containerRegistry.RegisterForNavigation<UpgradeToPremiumView>();
            // The loop only saves repeating the call. Each string is a SecondaryModalType member
            // plus View, so a new upsell modal needs its key appended here; for example,
            // "UpsellView" serves SecondaryModalType.Upsell.
            foreach (var upsell in new[] { "UpgradePremiumModalView", "GoPremiumView", "PremiumView", "PremiumUpsellView", "UpsellView", "PurchaseOnlineLicenseView" })
            {
                containerRegistry.RegisterForNavigation<UpgradeToPremiumView>(upsell);
            }
            containerRegistry.RegisterForNavigation<Verify2FAView>();
            containerRegistry.RegisterForNavigation<WelcomeToPremiumTrialView>();
            // The trial modals follow the same pattern, and all of them open
            // WelcomeToPremiumTrialView.
            foreach (var trial in new[] { "FreeTrialV2View", "FreeTrialMiniWizardView", "TryMBPremiumFor14DaysView", "TrialResetView" })
            {
                containerRegistry.RegisterForNavigation<WelcomeToPremiumTrialView>(trial);
            }
            containerRegistry.RegisterForNavigation<WelcomeTutorialView>();
            containerRegistry.RegisterForNavigation<TutorialStepsView>();
            containerRegistry.RegisterForNavigation<CheckTutorialLaterView>();
            containerRegistry.RegisterForNavigation<WelcomeToMb5View>();
            // The dialog class is also a page under the key for
            // SecondaryModalType.ServiceNotRespondingDialog. Its view model is paired explicitly
            // because the convention would look for ServiceNotRespondingDialogModel.
            containerRegistry.RegisterForNavigation<ServiceNotRespondingDialog, ServiceNotRespondingDialogViewModel>("ServiceNotRespondingDialogView");

            // Tray notification popups (TrayNotificationParameters.ViewName; Iris messages name theirs).
            containerRegistry.RegisterForNavigation<SimpleNotificationView, SimpleNotificationViewModel>();
            containerRegistry.RegisterForNavigation<ExploitBlockedNotificationView, SimpleNotificationViewModel>();
            containerRegistry.RegisterForNavigation<GeneralBlockNotificationView, SimpleNotificationViewModel>();
            containerRegistry.RegisterForNavigation<ImageNotificationView, SimpleNotificationViewModel>();
            containerRegistry.RegisterForNavigation<RTPBlockedNotificationView, RTPBlockedNotificationViewModel>();
            containerRegistry.RegisterForNavigation<RansomwareBlockedNotificationView, RansomwareBlockedNotificationViewModel>();
            containerRegistry.RegisterForNavigation<WebsiteBlockedNotificationView, WebsiteBlockedNotificationViewModel>();
            containerRegistry.RegisterForNavigation<ScanReminderNotificationView, ScanReminderNotificationViewModel>();
            containerRegistry.RegisterForNavigation<ScanNewDownloadsNotificationView, ScanNewDownloadsNotificationViewModel>();
            containerRegistry.RegisterForNavigation<WelcomeToMb5NotificationView, WelcomeToMb5NotificationViewModel>();
            containerRegistry.RegisterForNavigation<IrisNotificationTemplateView, IrisNotificationTemplateViewModel>();

            // Dialogs.
            containerRegistry.RegisterDialogWindow<DialogWindow>();
            // Dialogs are shown by these string keys. The keys are set explicitly, so renaming a
            // class leaves callers' keys unchanged.
            containerRegistry.RegisterDialog<SimpleDialog, SimpleDialogViewModel>("SimpleDialog");
            containerRegistry.RegisterDialog<SkipThreatsDialog, SkipThreatsDialogViewModel>("SkipThreatsDialog");
            containerRegistry.RegisterDialog<TamperProtectionPasswordDialog, TamperProtectionPasswordDialogViewModel>("TamperProtectionPasswordDialog");
            // This is the same class as the navigation registration above, so
            // ServiceNotRespondingDialog can appear either in a modal region or as a dialog
            // window.
            containerRegistry.RegisterDialog<ServiceNotRespondingDialog, ServiceNotRespondingDialogViewModel>("ServiceNotRespondingDialog");
        }
    }
}
