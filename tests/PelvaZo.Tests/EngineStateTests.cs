/*
 * Checks what the engine keeps across a restart, modelled as a second TestContainer opened on the
 * first one's database path, and what it refuses while unlicensed. The restart tests set values
 * through the first container's settings, allow-list, schedule, quarantine and tamper-protection
 * view models. They then read those values back through fresh view models and services in the
 * second container. The free-state tests either switch premium layers on through the protection
 * page or write premium options into EngineState.json, then check that services and page read them
 * as off. The last test triggers each notification automation target and expects a notification of
 * a distinct type for each.
 */
using System.Security;
using Draberia.Protection.Interop;
using PelvaZo.Automation;
using PelvaZo.Core.Enums;
using PelvaZo.Core.Extensions;
using PelvaZo.Data.Extensions;
using PelvaZo.Events;
using PelvaZo.Interfaces;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Notifications;
using PelvaZo.UICommon;
using PelvaZo.ViewModels;
using PelvaZo.ViewModels.Notifications;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using Xunit;
using static PelvaZo.Enums.Enums;
using static PelvaZo.Tests.TestEvents;
using static PelvaZo.Tests.ScanningTests;

namespace PelvaZo.Tests
{
    /// <summary>What the engine keeps for the user across a restart (a second container on the same database), and what it refuses in the free state.</summary>
    public class EngineStateTests
    {
        /// <summary>
        /// Gives code that captures SynchronizationContext.Current a plain context on the test
        /// thread.
        /// </summary>
        public EngineStateTests() => SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());

        /// <summary>
        /// Resolves a page and calls OnNavigatedTo with the type's name as the target, the way a
        /// navigation loads it. The parameters are passed along, null when none are given.
        /// </summary>
        private static T Open<T>(TestContainer test, NavigationParameters parameters = null) where T : INavigationAware
        {
            var page = test.Resolve<T>();
            page.OnNavigatedTo(new NavigationContext(null, typeof(T).Name, parameters));
            return page;
        }

        /// <summary>
        /// Builds a SecureString one character at a time through Aggregate, for the password
        /// properties.
        /// </summary>
        private static SecureString Secure(string text) => text.Aggregate(new SecureString(), (secure, c) => { secure.AppendChar(c); return secure; });

        [Fact]
        public void SettingsAndTheTamperPasswordSurviveARestart()
        {
            using var first = new TestContainer();
            // The database is created and the notification settings configured before any page is
            // opened.
            first.Container.EnsureDatabaseCreated();
            first.Resolve<INotificationsSettingsService>().Configure();
            var general = Open<GeneralSettingsViewModel>(first);
            // The restart check expects en-US as the display language after this choice.
            general.Language = general.Languages.First();
            (general.AutoApplyUpdates, general.NotifyNewVersion, general.UpdateCheckPeriodIndex) = (false, false, 2);
            (general.AllowDataCollection, general.EnhancedLogging) = (false, true);
            (general.UseProxyServer, general.ProxyServer, general.ProxyPort, general.ProxyUsername, general.ProxyPassword) = (true, "proxy.example", "8080", "user", "pass".ToSecureString());
            Assert.Null(general[nameof(general.ProxyPort)]); // the binding's validation, which writes a valid port
            var scans = Open<ScanAndDetectionsSettingsViewModel>(first);
            (scans.ScanForRootkits, scans.ScanArchives, scans.EnableContextMenu) = (true, false, false);
            var notifications = Open<NotificationSettingsViewModel>(first);
            (notifications.ShowSystemTrayNotification, notifications.CloseNotificationsAfterSelection) = (false, 0);
            var vpn = Open<VPNSettingsViewModel>(first);
            (vpn.IsAutoConnectUntrustedNetworks, vpn.IsTrustLocalDevices) = (true, false);
            var tree = Open<TamperProtectionViewModel>(first);
            // Checking the Registry node and running Next leads to the set-password page, where
            // the same password is typed twice and saved.
            tree.TreeModel.Single(n => n.Mask == (uint)TamperProtectionMask.Registry).IsChecked = true;
            tree.NextCommand.Execute();
            var password = Open<TamperProtectionSetPasswordViewModel>(first);
            password.Password = password.ConfirmPassword = Secure("secret");
            password.SaveCommand.Execute("save");

            // The same database path: this container plays the restarted program.
            using var second = new TestContainer(databasePath: first.DatabasePath);
            Assert.Equal("en-US", second.Resolve<IPoliciesService>().DisplayLanguage);
            general = Open<GeneralSettingsViewModel>(second);
            // UpdateCheckInterval is read back as 1 along with the index 2 that was set.
            Assert.Equal((false, false, 2, 1), (general.AutoApplyUpdates, general.NotifyNewVersion, general.UpdateCheckPeriodIndex, general.UpdateCheckInterval));
            Assert.Equal((false, true), (general.AllowDataCollection, general.EnhancedLogging));
            // ToUnsecureString turns the proxy password back into plain text for the comparison.
            Assert.Equal((true, "proxy.example", "8080", "user", "pass"), (general.UseProxyServer, general.ProxyServer, general.ProxyPort, general.ProxyUsername, general.ProxyPassword.ToUnsecureString()));
            scans = Open<ScanAndDetectionsSettingsViewModel>(second);
            Assert.Equal((true, false, false), (scans.ScanForRootkits, scans.ScanArchives, scans.EnableContextMenu));
            notifications = Open<NotificationSettingsViewModel>(second);
            Assert.Equal((false, 0), (notifications.ShowSystemTrayNotification, notifications.CloseNotificationsAfterSelection));
            vpn = Open<VPNSettingsViewModel>(second);
            Assert.Equal((true, false), (vpn.IsAutoConnectUntrustedNetworks, vpn.IsTrustLocalDevices));
            Assert.True(Open<TamperProtectionViewModel>(second).TreeModel.Single(n => n.Mask == (uint)TamperProtectionMask.Registry).IsChecked);

            // The password dialog of the restarted program takes the password set before.
            var dialog = second.Resolve<TamperProtectionPasswordDialogViewModel>();
            ButtonResult? closed = null;
            // RequestClose carries the button result. OK means the restarted dialog accepted the
            // saved password.
            dialog.RequestClose += r => closed = r.Result;
            dialog.OnDialogOpened(new DialogParameters());
            dialog.Password = Secure("secret");
            dialog.OkCommand.Execute();
            Assert.Equal(ButtonResult.OK, closed);
        }

        [Fact]
        public async Task ExclusionsAScheduleAndAQuarantinedFileSurviveARestart()
        {
            using var first = new TestContainer(r => r.RegisterInstance<IDialogService>(new AnsweringDialogs()));
            // Two folders side by side, so that checking one in the schedule's folder tree does not check their parent.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(first.DatabasePath), "kept")).FullName;
            string scanned = Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(first.DatabasePath), "scanned")).FullName;
            // dynamic lets one loop drive three unrelated view model types through their shared
            // Resource, OnNavigatedTo and SaveCommand members.
            foreach ((dynamic page, string resource) in new (object, string)[]
            {
                (first.Resolve<AllowList_AddFileOrFolderViewModel>(), folder),
                (first.Resolve<AllowList_AddWebsiteViewModel>(), "example.com"),
                (first.Resolve<AllowList_AddPreviouslyDetectedExploitViewModel>(), "CVE-2024-0001")
            })
            {
                page.OnNavigatedTo(new NavigationContext(null, "View"));
                page.Resource = resource;
                page.SaveCommand.Execute("buttonSave");
            }

            // A custom scan of the folder scheduled for tomorrow 9:00.
            var shown = Record<DisplaySecondaryModalEvent, ISecondaryModalEventPayload>(first);
            // Existing schedule ids are noted so the new one can be isolated afterwards.
            var before = first.Resolve<IScannerController>().GetScheduledScanIDs();
            first.Resolve<ScheduleScanViewModel>().CustomScanCommand.Execute();
            var configure = Open<ScheduleScanConfigureViewModel>(first, shown.Last().NavigationParameters);
            // The first tree node whose path is a prefix of the folder adds the folder to its
            // checked set.
            configure.TreeModel.First(d => folder.StartsWith(d.DirectoryPath)).AddCheckedFolders(new List<string> { folder });
            configure.NextCommand.Execute();
            var timeDate = Open<ScheduleScanTimeDateViewModel>(first, shown.Last().NavigationParameters);
            timeDate.StartDateTime = DateTime.Today.AddDays(1).AddHours(9);
            timeDate.ScheduleScanCommand.Execute();
            // The new schedule is the only id that was not present before.
            string id = Assert.Single(first.Resolve<IScannerController>().GetScheduledScanIDs().Except(before));

            // A scan of another folder finds the test file, which is quarantined.
            string threat = Path.Combine(scanned, "a.txt");
            File.WriteAllText(threat, TestString);
            var scan = first.Resolve<IScanService>();
            var parameters = scan.GetScanParameters(_ScanType.SCAN_TYPE_CUSTOM);
            parameters.AddCustomScanPath(scanned);
            scan.StartScan(parameters);
            WaitFor(() => scan.GetScanState() == ScanState.Finished);
            var clean = first.Resolve<ICleanService>();
            var cleaned = new ManualResetEventSlim();
            // Waits for CleanStateChanged to report completion, with a 30-second limit, instead of
            // polling the quarantine count.
            clean.CleanStateChanged += d => { if (d.CleanState == _CleanState.CLEAN_STATE_COMPLETED) cleaned.Set(); };
            clean.QueueClean(_ClientType.PELVAZO_CLIENT, "PelvaZo", scan.GetIntermediateScanResults());
            Assert.True(cleaned.Wait(TimeSpan.FromSeconds(30)));

            using var second = new TestContainer(r => r.RegisterInstance<IDialogService>(new AnsweringDialogs()), first.DatabasePath);
            var list = Open<AllowListViewModel>(second);
            // Exclusions come back in the order they were added. The file or folder exclusion has
            // an RTP child and a Scanner child.
            Assert.Equal(new[] { CommonExclusionType.FileFolder, CommonExclusionType.Domain, CommonExclusionType.Exploit }, list.AllowList.Select(row => row.Type));
            Assert.Equal(new[] { ProtectionControllerType.RTP, ProtectionControllerType.Scanner }, list.AllowList[0].Children.Select(c => c.ControllerType));
            var controller = second.Resolve<IScannerController>();
            Assert.Equal((_ScanType.SCAN_TYPE_CUSTOM, DateTime.Today.AddDays(1).AddHours(9)), (controller.GetScheduledScan(id).ScanType, controller.GetScheduledScan(id).StartTime));
            Assert.Equal(new[] { folder }, controller.GetScheduledScanParams(id).GetCustomScanPaths());
            // Exactly one schedule was added to the count seen before.
            Assert.Equal(before.Length + 1, controller.GetScheduledScanIDs().Length);

            var quarantined = Open<QuarantinedItemsViewModel>(second);
            Assert.Equal(threat, Assert.Single(quarantined.QuarantinedItems).ObjectPath);
            var history = second.Resolve<DetectionHistoryViewModel>();
            await history.OnNavigatedToAsync(new NavigationContext(null, "DetectionHistoryPageView"));
            // The history holds one entry, from the scan.
            Assert.Equal("Scan", Assert.Single(history.HistoryItems).DetectionType);

            // The restarted engine still restores the file it kept.
            quarantined.CheckAll = true;
            // The second container restores the file quarantined by the first.
            quarantined.RestoreCommand.Execute("buttonRestore");
            WaitFor(() => File.Exists(threat));
            Assert.Equal(TestString, File.ReadAllText(threat));
        }

        [Fact]
        public void PremiumLayersTurnedOnInTheFreeStateStayOffInTheEngineAndOnThePage()
        {
            // OK answers any dialog that switching the premium layers on may raise.
            using var test = new TestContainer(r => r.RegisterInstance<IDialogService>(new AnsweringDialogs { Answer = ButtonResult.OK }));
            var page = test.Resolve<ProtectionSettingsViewModel>();

            (page.MalwareProtection, page.WebProtection, page.RansomwareProtection, page.ExploitProtection) = (true, true, true, true);
            page.BruteForceProtection = true;

            // No layer is enabled in any of the four services, even though all were switched on.
            Assert.False(test.Resolve<IRTPService>().IsProtectionEnabled || test.Resolve<IMWACService>().IsProtectionEnabled
                || test.Resolve<IARWService>().IsProtectionEnabled || test.Resolve<IAEService>().IsProtectionEnabled);
            // With every layer refused, RTP reports itself misconfigured.
            Assert.Equal(_RTPStatus.RTP_Misconfigured, test.Resolve<IRTPService>().Status);
            Assert.False(test.Resolve<IMWACService>().BFPSettings.IsBFPEnabled);
            // The page reads the refused state back, so every switch shows off.
            Assert.False(page.MalwareProtection || page.WebProtection || page.RansomwareProtection || page.ExploitProtection || page.BruteForceProtection);
        }

        [Fact]
        public void PremiumOptionsKeptInTheStateFileReadOffInTheFreeState()
        {
            using var test = new TestContainer();
            // The file is written before any service is resolved, so the values checked below are
            // those loaded from it.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(test.DatabasePath), "EngineState.json"), """
                {
                  "MWACService": { "BFPEnabled": true },
                  "RTPService": { "AutoClean": true, "WacIntegration": 1, "AutoGameModeSwitching": true },
                  "UpdateService": { "AutoUpdateDbCls": true, "BetaChannelUpdates": true },
                  "MBAMService": { "DelayedStart": true },
                  "PoliciesService": { "ShowRealTimeNotification": true },
                  "AEService": { "Options": { "AE_Option_Block_Untrusted_Attachments": 1 } }
                }
                """);

            var (rtp, update) = (test.Resolve<IRTPService>(), test.Resolve<IUpdateService>());
            Assert.False(test.Resolve<IMWACService>().BFPSettings.IsBFPEnabled || rtp.AutoClean || rtp.AutoGameModeSwitching
                || update.AutoUpdateDbCls || update.BetaChannelUpdates || test.Resolve<IMBAMService>().DelayedStart
                || test.Resolve<IPoliciesService>().ShowRealTimeNotification);
            // WacIntegration 1 in the file still reads as disabled.
            Assert.Equal(_WACIntegrationSetting.WACI_DISABLED, rtp.WacIntegration);
            // The attachment option set to 1 in the file reads back as 0.
            Assert.Equal(0, test.Resolve<IAEService>().GetOption(_AeOptionName.AE_Option_Block_Untrusted_Attachments));
        }

        [Fact]
        public void ANotificationTargetHandedOnAsTheAppDoesAddsItsNotification()
        {
            // No context: the manager's UI-thread subscribers run at once on the calling thread.
            SynchronizationContext.SetSynchronizationContext(null);
            using var test = new TestContainer();
            test.Container.EnsureDatabaseCreated();
            var added = new List<IRawNotification>();
            // Collects each added IRawNotification. The identity projection and the filter that is
            // always true let every notification through.
            test.Resolve<INotificationsManager>().SubscribeOnUiThread<IRawNotification>(ItemChangeType.Added, added.Add, n => n, _ => true);
            // The notification centre is opened before the triggers so it receives the new
            // notifications.
            var centre = Open<NotificationsViewModel>(test);

            // One TriggerNotification command is sent for each target value.
            foreach (NotificationAutomationTarget target in Enum.GetValues<NotificationAutomationTarget>())
            {
                test.Resolve<IAutomationCommandManager>().ExecuteAutomationCommand(AutomationCommand.TriggerNotification, target);
            }

            // Each target added a notification of a different type.
            Assert.Equal(Enum.GetValues<NotificationAutomationTarget>().Length, added.Select(n => n.GetType()).Distinct().Count());
            Assert.Contains(added, n => n is RtpThreatNotification);
            // The centre lists the real-time threat notification under the same ID.
            Assert.Contains(centre.Notifications, n => n.Id == added.OfType<RtpThreatNotification>().Single().ID);
        }
    }
}
