/*
 * Drives the settings view models through a test container whose dialog service is an
 * AnsweringDialogs. The tests check that each page writes its options through the services and
 * policies and reads them back. They also check that locked pages ask for the tamper-protection
 * password and that restores need a confirmation. Each test gets its own container from the
 * constructor and releases it in Dispose. A password dialog is answered by running the real
 * password dialog view model with the text in _typed, while other dialogs get the fixed answer in
 * _dialogs.Answer. Protect and SettingsRegion set up a lock and a region before a test acts.
 */
using System.Security;
using Draberia.Protection.Interop;
using Microsoft.EntityFrameworkCore;
using PelvaZo.Core.Enums;
using PelvaZo.Core.Extensions;
using PelvaZo.Data;
using PelvaZo.Data.Extensions;
using PelvaZo.Events;
using PelvaZo.Models.NotificationModels;
using PelvaZo.Services;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using PelvaZo.UICommon;
using PelvaZo.ViewModels;
using System.Windows.Input;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using Xunit;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Tests
{
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// Records every dialog shown (Shown, Names) and answers it; tests change its Answer to
        /// pick Cancel or Yes for confirmations.
        /// </summary>
        private readonly AnsweringDialogs _dialogs = new();
        private readonly TestContainer _test;
        private readonly IPoliciesService _policies;
        /// <summary>
        /// Holds the text the next password dialog receives; it starts empty, and an empty password
        /// never unlocks in the checks below.
        /// </summary>
        private string _typed = string.Empty;

        public SettingsTests()
        {
            // Installs a plain synchronization context on the test thread before anything is
            // resolved.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            // MinValue puts the last unlock far in the past, so no unlock period is running when a
            // test starts; the second test later moves it to six minutes ago to end one.
            TamperProtectionUtils.ProtectionActivationDateTime = DateTime.MinValue;
            _test = new TestContainer(r => r.RegisterInstance<IDialogService>(_dialogs));
            // Only the password dialog is intercepted by name, and _typed is read when the dialog
            // is shown rather than when this lambda is set, so tests can change it between
            // commands.
            _dialogs.Answering = (name, parameters) => name == "TamperProtectionPasswordDialog" ? PasswordDialog(parameters) : null;
            _test.Container.EnsureDatabaseCreated();
            _policies = _test.Resolve<IPoliciesService>();
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so each test's container is disposed here
        /// once that test ends.
        /// </summary>
        public void Dispose() => _test.Dispose();

        /// <summary>Runs the real password dialog with the password typed in _typed (other dialogs get _dialogs.Answer).</summary>
        private IDialogResult PasswordDialog(IDialogParameters parameters)
        {
            var dialog = _test.Resolve<TamperProtectionPasswordDialogViewModel>();
            IDialogResult result = new AnsweringDialogs.Answered(ButtonResult.Cancel); // a wrong password keeps it open, so the user cancels
            // RequestClose fires only if the dialog closes itself; if it stays open, the Cancel
            // set above is what gets returned.
            dialog.RequestClose += r => result = r;
            dialog.OnDialogOpened(parameters);
            // A new SecureString is built from _typed on every showing.
            dialog.Password = Secure(_typed);
            dialog.OkCommand.Execute();
            dialog.OnDialogClosed();
            return result;
        }

        /// <summary>What a password box hands on: a writable copy, cleared by the view model when done.</summary>
        private static SecureString Secure(string text) => text.Aggregate(new SecureString(), (secure, c) => { secure.AppendChar(c); return secure; });

        /// <summary>
        /// Navigates to T the way a region would: the context names T as the target. It carries a
        /// "page" parameter only when a page is given; otherwise the parameters are empty.
        /// </summary>
        private T Open<T>(SettingsPage? page = null) where T : INavigationAware
        {
            var viewModel = _test.Resolve<T>();
            var parameters = new NavigationParameters();
            if (page != null)
            {
                parameters.Add("page", page.Value);
            }
            viewModel.OnNavigatedTo(new NavigationContext(null, typeof(T).Name, parameters));
            return viewModel;
        }

        /// <summary>General and scan settings locked behind the password "secret".</summary>
        private void Protect() => (_policies.Password, _policies.RestrictAccess, _policies.ProtectedAreas) = ("secret", true, (uint)(TamperProtectionArea.Preferences | TamperProtectionArea.PreferencesScans));

        /// <summary>The settings region, holding one placeholder per page (the views need a window).</summary>
        private IRegion SettingsRegion()
        {
            var region = new Region("SettingsRegion");
            _test.Resolve<IRegionManager>().Regions.Add(region);
            // Each of these five views is added as its own name string, so ActiveViews.Single()
            // compares directly with a view name in the assertions.
            foreach (var page in new[] { "GeneralSettingsView", "ScanAndDetectionsSettingsView", "ProtectionSettingsView", "VPNSettingsView", "NotificationSettingsView" })
            {
                region.Add(page, page);
            }
            return region;
        }

        [Fact]
        public void SettingsShellOpensTheRequestedPageAndSkipsLockedOnes()
        {
            var region = SettingsRegion();
            // RealTimeProtection is shown on ProtectionSettingsView.
            var shell = Open<SettingsViewModel>(SettingsPage.RealTimeProtection);
            Assert.Equal("ProtectionSettingsView", region.ActiveViews.Single());
            shell.NotificationPageCommand.Execute();
            Assert.Equal(SettingsPage.Notification, shell.SettingsNavigationPage);
            shell.ScanAndDetectionsPageCommand.Execute();
            Assert.Equal("ScanAndDetectionsSettingsView", region.ActiveViews.Single());

            // General and scans are locked: the shell opens the first unlocked page without asking.
            Protect();
            // The shell is left before reopening, so the second Open starts a new navigation with
            // the lock already in place.
            shell.OnNavigatedFrom(null);
            shell = Open<SettingsViewModel>(SettingsPage.General);
            // General was asked for but is locked, and ScansDetections is locked too, so the shell
            // lands on Protection, the first page that is not locked.
            Assert.Equal(SettingsPage.Protection, shell.SettingsNavigationPage);
            Assert.Equal("ProtectionSettingsView", region.ActiveViews.Single());
            // Skipping a locked page on open shows no dialog; the password is asked for only when
            // a locked page is chosen by command, as the next test shows.
            Assert.Empty(_dialogs.Shown);
        }

        [Fact]
        public void LockedPageAsksForThePasswordAndACorrectOneUnlocksEveryAreaForAWhile()
        {
            var region = SettingsRegion();
            var shell = Open<SettingsViewModel>(SettingsPage.VPN);
            // The lock is set while the shell is already showing VPN, which Protect does not lock.
            Protect();

            _typed = "wrong";
            shell.GeneralPageCommand.Execute();
            // A wrong password keeps the dialog open, so PasswordDialog returns Cancel and the
            // shell stays on VPN.
            Assert.Equal(new[] { "TamperProtectionPasswordDialog" }, _dialogs.Names);
            Assert.Equal(SettingsPage.VPN, shell.SettingsNavigationPage);

            _typed = "secret";
            shell.GeneralPageCommand.Execute();
            Assert.Equal("GeneralSettingsView", region.ActiveViews.Single());
            // The scan page opens without a new dialog because the right password unlocked both
            // Preferences areas; Shown counts two, the wrong try and the right one.
            shell.ScanAndDetectionsPageCommand.Execute();
            Assert.Equal(SettingsPage.ScansDetections, shell.SettingsNavigationPage);
            Assert.Equal(2, _dialogs.Shown.Count);

            // Once the unlock period is over the lock asks again when a restore is asked for, not when its
            // button is drawn; without a password nothing asks.
            TamperProtectionUtils.ProtectionActivationDateTime = DateTime.Now.AddMinutes(-6);
            // An empty typed password does not unlock, so every password dialog below ends in
            // Cancel and no restore reaches its confirmation.
            _typed = string.Empty;
            // Adds the three remaining page areas, so all five restore commands sit behind the
            // lock.
            _policies.ProtectedAreas |= (uint)(TamperProtectionArea.PreferencesHardening | TamperProtectionArea.PreferencesVPN | TamperProtectionArea.PreferencesNotifications);
            // The notification schedules are configured before that page is opened, as at start-up
            // in the notification test.
            _test.Resolve<INotificationsSettingsService>().Configure();
            var restores = new ICommand[] { Open<GeneralSettingsViewModel>().RestoreDefaultSettingsCommand, Open<ScanAndDetectionsSettingsViewModel>().RestoreDefaultSettingsCommand,
                Open<ProtectionSettingsViewModel>().RestoreDefaultSettingsCommand, Open<VPNSettingsViewModel>().RestoreDefaultSettingsCommand,
                Open<NotificationSettingsViewModel>().RestoreDefaultSettingsCommand };
            // CanExecute is true on every page and shows nothing, which is why Shown is still at
            // the two dialogs from before.
            Assert.All(restores, restore => Assert.True(restore.CanExecute(null)));
            Assert.Equal(2, _dialogs.Shown.Count);
            Assert.All(restores, restore => restore.Execute(null));
            // Each of the five Execute calls asked once for the password, and none got past it, so
            // no confirmation followed.
            Assert.Equal(Enumerable.Repeat("TamperProtectionPasswordDialog", 5), _dialogs.Names.Skip(2));
            // With the lock removed, the same commands go straight to their confirmation, which
            // Cancel answers without restoring anything.
            TamperProtectionUtils.ResetTamperProtectionConfig(_policies);
            _dialogs.Answer = ButtonResult.Cancel;
            Assert.All(restores, restore => restore.Execute(null));
            // The names after the first seven are five confirmations, one per restore, with no
            // password dialog among them.
            Assert.Equal(Enumerable.Repeat("SimpleDialog", 5), _dialogs.Names.Skip(7));
        }

        [Fact]
        public void GeneralSettingsWriteEachOptionThroughItsServiceAndReadItBack()
        {
            var general = Open<GeneralSettingsViewModel>();
            Assert.Equal(new[] { "English" }, general.Languages); // the built-in entry; strings.en-US.xml names the same language
            (general.Language, general.DisplayTheme, general.AutoApplyUpdates, general.NotifyNewVersion) = ("English", SettingsDisplayTheme.Dark, false, false);
            general.UpdateCheckPeriodIndex = 2; // days, then 3 of them
            // Three days reaches the update service as 4320 (3 × 24 × 60), as asserted below.
            general.UpdateCheckInterval = 3;
            (general.AllowDataCollection, general.EnhancedLogging, general.ClassicDashboardEnabled) = (false, true, true);
            (general.UseProxyServer, general.ProxyServer, general.ProxyPort) = (true, "proxy.example", "8080");
            // The indexer returns one validation message per property, and null while the port is
            // valid.
            Assert.Null(general[nameof(general.ProxyPort)]);
            // 99999 is above the largest TCP port, 65535, so validation fails, and the policy
            // keeps 8080, as the later assertions show.
            general.ProxyPort = "99999";
            Assert.Equal(TranslationService.GetValue("InvalidPort"), general[nameof(general.ProxyPort)]);
            (general.ProxyUsername, general.ProxyPassword) = ("user", "pass".ToSecureString());

            // The language chosen by its display name is stored as its culture code.
            Assert.Equal("en-US", _policies.DisplayLanguage);
            Assert.Equal(SettingsDisplayTheme.Dark, _test.Resolve<IThemeService>().SettingsDisplayTheme);
            Assert.Equal(4320u, _test.Resolve<IUpdateService>().UpdateCheckInterval);
            // Turning data collection off is written to both the cloud service and the telemetry
            // service.
            Assert.False(_test.Resolve<ICloudService>().AllowDataCollection || _test.Resolve<ITelemetryService>().AllowDataCollection);
            // EnhancedLogging on reaches the scanning service as the debug log level.
            Assert.Equal(_SCLogLevel.SC_LOG_LEVEL_DEBUG, _test.Resolve<IMBAMService>().LogLevel);
            // The secure proxy password ends up in the policies as plain text.
            Assert.Equal((8080u, "pass"), (_policies.ProxyPort, _policies.ProxyPassword));

            var again = Open<GeneralSettingsViewModel>();
            _ = again.Languages;
            Assert.Equal(("English", SettingsDisplayTheme.Dark, false, false), (again.Language, again.DisplayTheme, again.AutoApplyUpdates, again.NotifyNewVersion));
            // The unit index 2 and the count 3 come back from the stored interval; the list of
            // intervals offered holds 14 entries.
            Assert.Equal((3, 2, 14), (again.UpdateCheckInterval, again.UpdateCheckPeriodIndex, again.UpdateCheckIntervals.Length));
            Assert.Equal((false, true, true), (again.AllowDataCollection, again.EnhancedLogging, again.ClassicDashboardEnabled));
            Assert.Equal((true, "proxy.example", "8080", "user", "pass"), (again.UseProxyServer, again.ProxyServer, again.ProxyPort, again.ProxyUsername, again.ProxyPassword.ToUnsecureString()));

            // Free licence: premium options read off and the restore applies the free defaults.
            again.UpdateThreatIntelligence = true;
            // The setter throws nothing, but under the free licence the option still reads off.
            Assert.False(again.UpdateThreatIntelligence);
            again.RestoreDefaultSettingsCommand.Execute(null);
            // Theme, data collection, logging, classic dashboard and proxy go back to their
            // defaults, and data collection is the only one that becomes on.
            Assert.Equal((SettingsDisplayTheme.SystemTheme, true, false, false, false), (again.DisplayTheme, again.AllowDataCollection, again.EnhancedLogging, again.ClassicDashboardEnabled, again.UseProxyServer));
        }

        [Fact]
        public void NotificationSettingsWriteEachToggleFollowTheOverridesAndRestoreTheDefaults()
        {
            // As at start-up: the defaults are configured (an invalid close timeout goes back to two minutes),
            // the stored schedules too, and the downloads notifier listens.
            _policies.CloseNotifyTimeout = 5000;
            // 5000 is rejected as a close timeout and replaced with 120000 milliseconds, which is
            // two minutes.
            _test.Resolve<IDefaultSettingsConfigurationService>().Configure();
            Assert.Equal(120000u, _policies.CloseNotifyTimeout);
            _test.Resolve<INotificationsSettingsService>().Configure();
            // Resolving the notifier is enough to start it listening; the instance itself is not
            // kept.
            _test.Resolve<ScanNewDownloadsNotifier>();
            var modals = new List<SecondaryModalType>();
            // Records the type of each secondary modal raised, to check which one the manage link
            // opens.
            _test.Resolve<IEventAggregator>().GetEvent<DisplaySecondaryModalEvent>().Subscribe(p => modals.Add(p.ModalType));

            var page = Open<NotificationSettingsViewModel>();
            Assert.True(page.EnableScanNewDownloads && page.ShowScanNewDownloads);
            // The default downloads-scan interval offered is seven days.
            Assert.Equal(TimeSpan.FromDays(7), page.SelectedScanNewDownloadsOption.Item2);
            (page.ShowSystemTrayNotification, page.SecurityAdvisorNotification, page.ScanReminder, page.ScanReminderOption) = (false, false, true, 3);
            (page.MarketingNotifications, page.CloseNotificationsAfterSelection, page.EnableScanNewDownloads, page.ShowRealTimeNotification) = (false, 0, false, true);
            // With real-time notifications premium-only, the manage-alerts link raises the Premium
            // modal.
            page.ManageAlertsCommand.Execute("manageAlerts");

            var again = Open<NotificationSettingsViewModel>();
            Assert.Equal((false, false, true, 3, false, 0, false), (again.ShowSystemTrayNotification, again.SecurityAdvisorNotification, again.ScanReminder,
                again.ScanReminderOption, again.MarketingNotifications, again.CloseNotificationsAfterSelection, again.EnableScanNewDownloads));
            Assert.False(again.ShowRealTimeNotification); // premium-only: off in the free state, its manage link goes to the upsell
            // Exactly one modal was raised in the whole sequence.
            Assert.Equal(new[] { SecondaryModalType.Premium }, modals);

            // An enabled override decides over the user's choice; a disabled one leaves it.
            SetOverride(true, FeatureStatus.Allowed);
            // An enabled Allowed override switches the downloads scan back on, although the user
            // switched it off above.
            Assert.True(Open<NotificationSettingsViewModel>().EnableScanNewDownloads);
            SetOverride(true, FeatureStatus.Disabled);
            // An enabled Disabled override hides the option altogether.
            Assert.False(Open<NotificationSettingsViewModel>().ShowScanNewDownloads);
            SetOverride(false, FeatureStatus.Disabled);
            // A disabled override is ignored, so the option shows again whatever value it holds.
            Assert.True(Open<NotificationSettingsViewModel>().ShowScanNewDownloads);

            _dialogs.Answer = ButtonResult.Yes;
            // The restore runs on the earlier instance, and the page opened afterwards reads back
            // the defaults.
            again.RestoreDefaultSettingsCommand.Execute(null);
            var restored = Open<NotificationSettingsViewModel>();
            // After the restore, every toggle is on, the scan reminder option is 4 and the close
            // timeout is 120000.
            Assert.Equal((true, true, true, 4, true, 120000, true), (restored.ShowSystemTrayNotification, restored.SecurityAdvisorNotification, restored.ScanReminder,
                restored.ScanReminderOption, restored.MarketingNotifications, restored.CloseNotificationsAfterSelection, restored.EnableScanNewDownloads));
        }

        [Fact]
        public void NotificationSettingsPageFollowsTheServicesOnlyWhileItIsShown()
        {
            _test.Resolve<INotificationsSettingsService>().Configure();
            var page = _test.Resolve<NotificationSettingsViewModel>();
            var region = new Region("SettingsRegion");
            _test.Resolve<IRegionManager>().Regions.Add(region);
            // An anonymous object carrying the page as its DataContext is added under the
            // notification view name, so no window is needed.
            region.Add(new { DataContext = page }, "NotificationSettingsView");
            var shell = Open<SettingsViewModel>(SettingsPage.Notification);
            var raised = new List<string>();
            // Collects the names of the properties the page raises, in order.
            page.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
            void ChangeOutsideThePage()
            {
                raised.Clear();
                _policies.ShowSystemTrayNotification = !_policies.ShowSystemTrayNotification;
                // Clearing game-mode apps in the protection service should reach the page as a
                // PlayModeCount change.
                _test.Resolve<IRTPService>().ClearGameModeApps();
            }

            ChangeOutsideThePage();
            // Both outside changes reach the page while it is shown, in the order they were made.
            Assert.Equal(new[] { nameof(page.ShowSystemTrayNotification), nameof(page.PlayModeCount) }, raised);

            // The settings panel is closed: the page is removed from its region and no longer reacts.
            shell.OnNavigatedFrom(null);
            // Leaving the shell removes the page's view from the region.
            Assert.Empty(region.Views);
            ChangeOutsideThePage();
            // After that, neither change raises anything on the page.
            Assert.Empty(raised);
        }

        /// <summary>
        /// Keeps a single ScanNewDownloads override row: it reuses the one row if present and adds
        /// it otherwise, and SingleOrDefault throws if the table holds more than one. The value is
        /// stored by name, so FeatureStatus.Disabled is written as "Disabled".
        /// </summary>
        private void SetOverride(bool enabled, FeatureStatus value)
        {
            using var db = _test.Resolve<IDbContextFactory<AppDbContext>>().CreateDbContext();
            var entry = db.OverridableSettings.SingleOrDefault() ?? db.Add(new OverridableSettings { Type = OverrideSetting.ScanNewDownloads }).Entity;
            (entry.Enabled, entry.Value) = (enabled, value.ToString());
            db.SaveChanges();
        }

        [Fact]
        public void ScanAndDetectionsWriteEachOptionAndRestoreTheDefaultsOnlyAfterConfirmation()
        {
            var page = Open<ScanAndDetectionsSettingsViewModel>();
            // With no allow list set up, the status reads the translated NotConfigured text.
            Assert.Equal(TranslationService.GetValue("NotConfigured"), page.AllowListStatus);
            (page.ScanForRootkits, page.ScanArchives, page.Shuriken, page.EnableContextMenu) = (true, false, false, false);
            (page.PupHandlingIndex, page.PumHandlingIndex) = ((int)_PupPumHandling.PUP_HANDLING_IGNORE, (int)_PupPumHandling.PUP_HANDLING_DELETE);

            var scanner = _test.Resolve<IScannerController>();
            var rtp = _test.Resolve<IRTPService>();
            // Shuriken is written to both the scanner and the real-time protection service.
            Assert.Equal((true, false, false, false), (scanner.ScanRootkit, scanner.ScanArchives, scanner.EnableShuriken, rtp.EnableShuriken));
            // The indexes chosen from _PupPumHandling reach the real-time service as the
            // _RtpPupPumHandling values of the same names.
            Assert.Equal((_RtpPupPumHandling.PUP_HANDLING_IGNORE, _RtpPupPumHandling.PUP_HANDLING_DELETE), (rtp.PUPHandling, rtp.PUMHandling));
            Assert.False(_policies.EnableContextMenu);

            var again = Open<ScanAndDetectionsSettingsViewModel>();
            // The ignore and delete choices are expected to read back as indexes 1 and 0.
            Assert.Equal((true, false, false, 1, 0, false), (again.ScanForRootkits, again.ScanArchives, again.Shuriken, again.PupHandlingIndex, again.PumHandlingIndex, again.EnableContextMenu));

            _dialogs.Answer = ButtonResult.Cancel;
            // The confirmation is cancelled, so nothing is restored and rootkit scanning stays on.
            again.RestoreDefaultSettingsCommand.Execute(null);
            Assert.True(again.ScanForRootkits);
            _dialogs.Answer = ButtonResult.Yes;
            again.RestoreDefaultSettingsCommand.Execute(null);
            // Once confirmed, the defaults put rootkit scanning off; archives, Shuriken and the
            // context menu on; and PUP handling at quarantine.
            Assert.Equal((false, true, true, (int)_PupPumHandling.OPTION_QUARANTINE, true), (again.ScanForRootkits, again.ScanArchives, again.Shuriken, again.PupHandlingIndex, again.EnableContextMenu));
        }

        [Fact]
        public void TamperProtectionSetsItsPasswordAndLocksTheChosenAreas()
        {
            var modals = new List<SecondaryModalType>();
            _test.Resolve<IEventAggregator>().GetEvent<DisplaySecondaryModalEvent>().Subscribe(p => modals.Add(p.ModalType));
            var tree = Open<TamperProtectionViewModel>();
            // No node is checked yet, so BlockAll reads false.
            Assert.False(tree.BlockAll);
            // Only the plugins child of Files is checked, while Registry is checked as a whole.
            tree.TreeModel.Single(n => n.Mask == (uint)TamperProtectionMask.Files).Children.Single(n => n.Mask == (uint)TamperProtectionMask.Files_Plugins).IsChecked = true;
            tree.TreeModel.Single(n => n.Mask == (uint)TamperProtectionMask.Registry).IsChecked = true;
            // Next moves on by raising the set-password modal.
            tree.NextCommand.Execute();
            Assert.Equal(new[] { SecondaryModalType.TamperProtectionSetPassword }, modals);

            // A mismatch shows its error under the confirm field and saves nothing.
            var password = Open<TamperProtectionSetPasswordViewModel>();
            (password.Password, password.ConfirmPassword) = (Secure("secret"), Secure("secreT"));
            // The mismatch, here only a difference of case, is reported on ConfirmPassword.
            Assert.Equal(TranslationService.GetValue("PasswordsDoNotMatch"), password[nameof(password.ConfirmPassword)]);
            Assert.False(password.IsSaveEnabled);
            // Saving while the button is disabled leaves the policies untouched: no password and
            // no areas.
            password.SaveCommand.Execute("save");
            Assert.Equal((string.Empty, 0u), (_policies.Password, _policies.ProtectedAreas));

            password.ConfirmPassword = Secure("secret");
            // Matching passwords clear the error.
            Assert.Null(password[nameof(password.ConfirmPassword)]);
            password.SaveCommand.Execute("save");
            Assert.Equal(("secret", true), (_policies.Password, _policies.RestrictAccess));
            // The saved areas are the checked masks combined: Registry, and only the plugins child
            // of Files.
            Assert.Equal((uint)(TamperProtectionMask.Registry | TamperProtectionMask.Files_Plugins), _policies.ProtectedAreas);
            // Both pages are left, so the tree below is built again from the policies.
            tree.OnNavigatedFrom(null);
            password.OnNavigatedFrom(null);

            // The tree is built from the policies, and the chosen General area now asks for the password.
            var rebuilt = Open<TamperProtectionViewModel>();
            // With some nodes checked and others not, BlockAll is null rather than true or false.
            Assert.Null(rebuilt.BlockAll);
            Assert.True(rebuilt.TreeModel.Single(n => n.Mask == (uint)TamperProtectionMask.Registry).IsChecked);
            _typed = "wrong";
            _dialogs.Answer = ButtonResult.Cancel;
            var restore = Open<GeneralSettingsViewModel>().RestoreDefaultSettingsCommand;
            // The wrong password stops the restore at the password dialog, before any
            // confirmation.
            restore.Execute(null);
            Assert.Equal(new[] { "TamperProtectionPasswordDialog" }, _dialogs.Names);

            // A new password replaces the old one and locks again at once.
            var change = Open<TamperProtectionSetPasswordViewModel>();
            // A single SecureString is handed to both fields.
            change.Password = change.ConfirmPassword = Secure("changed");
            change.SaveCommand.Execute("save");
            _typed = "secret";
            // The old password no longer unlocks: one more password dialog and no confirmation.
            restore.Execute(null);
            _typed = "changed";
            // The new password unlocks, and the restore then asks for a confirmation, which the
            // Cancel answer set earlier declines.
            restore.Execute(null);
            // Three password dialogs in all, then the single confirmation.
            Assert.Equal(new[] { "TamperProtectionPasswordDialog", "TamperProtectionPasswordDialog", "TamperProtectionPasswordDialog", "SimpleDialog" }, _dialogs.Names);
        }
    }
}
