/*
 * Tests the notifiers, the notification centre, tray pop-ups, engine prompts and in-app message
 * buttons against a container with no synchronization context. Posted checks whether the manager
 * holds any notification of a type. WaitFor polls a condition for work that finishes on other
 * threads. Raise invokes a service's event delegate through reflection to simulate engine events.
 * Log reads the program's ui log next to the database. Recorded lists the content of each
 * telemetry event of one type. Each test builds its own container and database, so notifications
 * and settings never carry over from one test to another.
 */
using System.IO;
using System.Reflection;
using System.Threading;
using Draberia.Protection.Interop;
using PelvaZo.Core.Events;
using PelvaZo.Core.Interfaces;
using PelvaZo.Data.Extensions;
using PelvaZo.Data.Repositories;
using PelvaZo.Events;
using PelvaZo.Extensions;
using PelvaZo.Interfaces;
using PelvaZo.Models.NotificationModels;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Enums;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Iris.Interfaces;
using PelvaZo.Services.Iris.Models.ControlStatementChain;
using PelvaZo.Services.Notifications;
using PelvaZo.Tray.Interfaces;
using PelvaZo.TrayNotifications.ViewModels;
using PelvaZo.ViewModels.Notifications;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using Xunit;

namespace PelvaZo.Tests
{
    public class NotificationsTests
    {
        private static TestContainer NewContainer(AnsweringDialogs dialogs = null)
        {
            // No context: the manager's UI-thread subscribers run at once on the calling thread.
            SynchronizationContext.SetSynchronizationContext(null);
            // Without a caller-supplied dialog service, every dialog is answered with the default
            // answer.
            var test = new TestContainer(r => r.RegisterInstance<IDialogService>(dialogs ?? new AnsweringDialogs()));
            test.Container.EnsureDatabaseCreated();
            return test;
        }

        private static bool Posted(TestContainer test, NotificationType type) => test.Resolve<INotificationsManager>().GetLatestNotification(type) != null;

        private static void WaitFor(Func<bool> condition)
        {
            // Up to 200 tries 50 ms apart, about ten seconds; the final assert checks once more,
            // so a condition that becomes true on the last try still passes.
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(50);
            }

            Assert.True(condition());
        }

        // The stand-ins block no exploit and quarantine nothing by themselves: the test raises their
        // events as the engine does.
        private static void Raise<T>(object service, string eventName, T details)
            => ((Action<T>)service.GetType().GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(service))?.Invoke(details);

        // The engine stand-in writes each prompt answer it gets to the program's log.
        private static string Log(TestContainer test)
        {
            // Opened with ReadWrite sharing because the program's logger may still hold the file
            // open; Single requires exactly one matching log.
            using var stream = new FileStream(Directory.GetFiles(Path.GetDirectoryName(test.DatabasePath), "ui*.log").Single(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return new StreamReader(stream).ReadToEnd();
        }

        private static List<string> Recorded(TestContainer test, string eventType) => test.Resolve<IAmplitudeRepository>()
            .GetAllPaged(100, e => e.EventType == eventType).SelectMany(p => p.Result).Select(e => e.EventProperties.Content).ToList();

        [Fact]
        public void NotifiersPostWhenTheirConditionHoldsAndNotOtherwise()
        {
            using var test = NewContainer();
            var settings = test.Resolve<IMBSettings>();
            var events = test.Resolve<IEventAggregator>();
            // The reminder is switched on and was due a day ago, so publishing the reminder event
            // should post it.
            settings.AddOrUpdate<ScanSettings>(s => { s.ScanReminder = true; s.NextScanReminderTimeUtc = DateTime.UtcNow.AddDays(-1); });
            // Onboarding marked as seen, so the welcome notifier posts.
            settings.AddOrUpdate<ApplicationSettings>(s => s.CountOnboardingSeen = 1);

            // Resolved before the event is published so the notifier exists to receive it.
            test.Resolve<ScanReminderNotifier>();
            events.GetEvent<ScanReminderEvent>().Publish();
            test.Resolve<WelcomeToMb5Notifier>().LaunchNotifier();
            test.Resolve<ComputerRebootNotifier>().ShowCriticalPrompt();
            test.Resolve<ScanNotificationModel>();
            var scanService = test.Resolve<IScanService>();
            var scan = scanService.GetScanParameters(_ScanType.SCAN_TYPE_CUSTOM);
            // A custom scan of the database folder; the scan finishes on another thread, hence the
            // WaitFor below.
            scan.AddCustomScanPath(Path.GetDirectoryName(test.DatabasePath));
            scanService.StartScan(scan);

            // The free licence stand-in: no licence, trial or lifecycle reminder, no trial to reset,
            // no protection-disabled alert when a layer stops, and a refused VPN never connects.
            test.Resolve<LicenseNotifier>().LaunchLicenseNotifier();
            test.Resolve<LicenseNotifier>().LaunchTrialNotifier();
            test.Resolve<TrialLifecycleNotifier>().LaunchNotifier();
            test.Resolve<TrialResetNotifier>().LaunchNotifier();
            test.Resolve<ProtectionNotificationModel>();
            test.Resolve<IRTPService>().StopProtection();
            test.Resolve<VPNNotificationModel>();
            test.Resolve<IVPNService>().Connect();
            // Installed less than a week ago: the advisor waits even with open warnings.
            test.Resolve<SecurityAdvisorNotifier>().LaunchNotifier();

            // Waits up to about ten seconds for the scan to complete and post its notification.
            WaitFor(() => Posted(test, NotificationType.Scan));
            Assert.True(Posted(test, NotificationType.ScanReminder));
            Assert.True(Posted(test, NotificationType.WelcomeToMb5Notification));
            Assert.True(((RebootNotification)test.Resolve<INotificationsManager>().GetLatestNotification(NotificationType.Reboot)).IsCritical);
            foreach (var type in new[] { NotificationType.LicenseNotification_Experiment, NotificationType.LicenseTrialNotificationExperiment,
                NotificationType.LifecycleModule, NotificationType.TrialAvailableModule, NotificationType.ProtectionDisabled, NotificationType.SecurityAdvisor })
            {
                Assert.False(Posted(test, type), type.ToString());
            }

            // The refused connection never reports a connected state.
            Assert.DoesNotContain(test.Resolve<INotificationsService>().GetRawNotifications(), n => n is VpnConnectionNotification { ConnectionState: _VPNConnectionState.VPN_CONNECTION_STATE_CONNECTED });

            // Once read, the welcome is not posted again; a turned-off reminder stays quiet.
            var manager = test.Resolve<INotificationsManager>();
            // Marking the welcome as read means launching its notifier again adds no second
            // welcome.
            manager.MarkAsRead(manager.GetLatestNotification(NotificationType.WelcomeToMb5Notification).ID);
            settings.AddOrUpdate<ScanSettings>(s => s.ScanReminder = false);
            // Removed after the reminder is turned off, so Posted below shows whether a new
            // reminder appears.
            manager.Remove(manager.GetLatestNotification(NotificationType.ScanReminder).ID);
            test.Resolve<WelcomeToMb5Notifier>().LaunchNotifier();
            events.GetEvent<ScanReminderEvent>().Publish();
            Assert.Single(test.Resolve<INotificationsService>().GetRawNotifications(n => n.NotificationType == NotificationType.WelcomeToMb5Notification));
            Assert.False(Posted(test, NotificationType.ScanReminder));
        }

        [Fact]
        public void NewDownloadsNotifierPostsOnlyWhenAFileWasDownloadedWithinItsInterval()
        {
            using var test = NewContainer();
            string home = Environment.GetEnvironmentVariable("HOME");
            string downloads = Path.Combine(Path.GetDirectoryName(test.DatabasePath), "Downloads");
            Directory.CreateDirectory(downloads);
            // With HOME set to the database folder, the Downloads folder created above is the one
            // the notifier checks.
            Environment.SetEnvironmentVariable("HOME", Path.GetDirectoryName(test.DatabasePath));
            try
            {
                var settings = test.Resolve<INotificationsSettingsService>();
                // Configured before the notifier is resolved, so its display times are stored.
                settings.Configure();
                var notifier = test.Resolve<ScanNewDownloadsNotifier>();
                // An hour's interval keeps the notifier's own timer out of the way; the check is run
                // by hand once its display time has come.
                test.Resolve<IEventAggregator>().GetEvent<ScanNewDownloadsSettingsChangedEvent>().Publish((true, TimeSpan.FromHours(1), true));
                // Puts the stored display time a second in the past, so the next LaunchNotifier
                // runs its check now.
                void DisplayTimeHasCome() => settings.AddOrUpdate(NotificationType.ScanNewDownloads, s =>
                {
                    s.NextDisplayTime = DateTime.UtcNow.AddSeconds(-1);
                    return s;
                });

                DisplayTimeHasCome();
                notifier.LaunchNotifier();
                // The folder is still empty, so nothing is posted.
                Assert.False(Posted(test, NotificationType.ScanNewDownloads));

                // A file written now falls inside the one-hour interval.
                File.WriteAllText(Path.Combine(downloads, "setup.exe"), "new");
                DisplayTimeHasCome();
                notifier.LaunchNotifier();
                Assert.True(Posted(test, NotificationType.ScanNewDownloads));
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", home);
            }
        }

        [Fact]
        public void AnExploitBlockedAgainIsNotifiedOnceItsEntryHasSeenThreeEvents()
        {
            using var test = NewContainer();
            test.Resolve<ProtectionNotificationModel>();
            var (ae, clean) = (test.Resolve<IAEService>(), test.Resolve<ICleanService>());
            // Counts only exploit notifications, read fresh from the service on each call.
            int Shown() => test.Resolve<INotificationsService>().GetRawNotifications(n => n.NotificationType == NotificationType.ExploitBlocked).Count();

            // The same exploit four times: the first notifies, the next two are held back, the fourth notifies again.
            for (int i = 0; i < 4; i++)
            {
                Raise(ae, "ExploitBlocked", new ExploitBlockNotificationDetails { AppDisplayName = "Word", BlockedFileName = "/apps/word.exe" });
            }
            // Four events give two notifications, from the first and the fourth.
            Assert.Equal(2, Shown());

            // Quarantine events of a blocked exploit count too, however many there are.
            Raise(ae, "ExploitBlocked", new ExploitBlockNotificationDetails { AppDisplayName = "Reader", BlockedFileName = "/apps/reader.exe" });
            Raise(clean, "QuarantineItemAdded", new QuarantineItemAddedDetails { ThreatName = "Exploit.Payload", ObjectPath = "/apps/reader.exe" });
            Raise(clean, "QuarantineItemAdded", new QuarantineItemAddedDetails { ThreatName = "Exploit.Payload", ObjectPath = "/apps/reader.exe" });
            Raise(ae, "ExploitBlocked", new ExploitBlockNotificationDetails { AppDisplayName = "Reader", BlockedFileName = "/apps/reader.exe" });
            Raise(ae, "ExploitBlocked", new ExploitBlockNotificationDetails { AppDisplayName = "Reader", BlockedFileName = "/apps/reader.exe" });
            Assert.Equal(4, Shown());
            // The total equals the exploit count, so the quarantine events posted no notifications
            // of their own.
            Assert.Equal(4, test.Resolve<INotificationsService>().GetRawNotifications().Count());
        }

        [Fact]
        public void PromptButtonsAnswerTheEngineWithTheChoiceTheyName()
        {
            using var test = NewContainer();
            var factory = test.Resolve<ICustomTrayNotificationsFactory>();
            void Click(IRawNotification prompt, Func<SimpleNotificationViewModel, DelegateCommand> button)
            {
                var popup = test.Resolve<SimpleNotificationViewModel>();
                // The pop-up reads the prompt from the parameters the factory builds for it, as
                // the tray would.
                popup.OnNotify(factory.Create(prompt).NavigationParameters);
                button(popup).Execute();
            }

            // On an RTP prompt the third button answers with allow; on web prompts both the second
            // and third buttons answer with ignore.
            Click(new RtpActionPromptedNotification("GeneralBlockNotification", new RTPActionPromptedDetails { MessageId = 1, ThreatName = "PUP.Optional.Bar", ObjectName = "/tmp/bar.exe" }), p => p.TertiaryButtonClickedCommand);
            Click(new MwacActionPromptedNotification("GeneralBlockNotification", new MwacActionPromptedDetails { MessageId = 2, ThreatName = "PUP.Optional.Web", ObjectName = "/tmp/web.exe" }), p => p.SecondaryButtonClickedCommand);
            Click(new MwacActionPromptedNotification("GeneralBlockNotification", new MwacActionPromptedDetails { MessageId = 3, ThreatName = "PUP.Optional.Web", ObjectName = "/tmp/web.exe" }), p => p.TertiaryButtonClickedCommand);

            // Ignore once lets the object through; always ignore on a web prompt ignores it, it does not terminate it.
            string log = Log(test);
            Assert.Contains("RTP prompt 1 answered with \"RTP_ACTION_ALLOW\"", log);
            Assert.Contains("Web protection prompt 2 answered with \"MWAC_ACTION_IGNORE\"", log);
            Assert.Contains("Web protection prompt 3 answered with \"MWAC_ACTION_IGNORE\"", log);
        }

        [Fact]
        public void NotificationCentreListsMarksReadDeletesOneAndDeletesAllOnlyAfterConfirmation()
        {
            // No at first, so the first Delete all is declined.
            var dialogs = new AnsweringDialogs { Answer = ButtonResult.No };
            using var test = NewContainer(dialogs);
            var manager = test.Resolve<INotificationsManager>();
            var website = new WebsiteBlockedNotification("WebsiteBlockedNotification", new WebsiteBlockedNotificationDetails { Domain = "bad.example" });
            manager.Add(website);
            // A scan completion notification, which the centre does not list, as the next
            // assertion shows.
            manager.Add(new ScanNotification("ScanCompleteNotification", false, false, true));
            var centre = test.Resolve<NotificationsViewModel>();
            centre.OnNavigatedTo(new NavigationContext(null, "NotificationsView"));
            Assert.Equal(website.ID, Assert.Single(centre.Notifications).Id);

            // A new protection event arrives on top while the centre is open.
            manager.Add(new ExploitBlockedNotification("ExploitBlockedNotification", new ExploitBlockNotificationDetails { AppDisplayName = "Word" }));
            // The list grows while the centre is open, and the new entry goes first.
            Assert.Equal(2, centre.Notifications.Count);
            IPrimaryModalEventPayload modal = null;
            test.Resolve<IEventAggregator>().GetEvent<DisplayPrimaryModalEvent>().Subscribe(p => modal = p);
            // Index 1 is the website notification, because the newer exploit entry is at the top.
            var item = centre.Notifications[1];
            item.MarkAsReadCommand.Execute();
            Assert.True(item.IsRead);
            Assert.True(manager.GetNotificationCenterNotifications().Single(n => n.ID == website.ID).IsRead);
            // Marking it read also published a request for the Detection History primary modal.
            Assert.Equal(Enums.Enums.PrimaryModalType.DetectionHistory, modal.ModalType);

            // Deletes the exploit entry at the top, leaving only the website entry.
            centre.Notifications[0].DeleteCommand.Execute();
            Assert.Equal(website.ID, Assert.Single(centre.Notifications).Id);
            centre.DeleteAllCommand.Execute();
            // The declined confirmation leaves the list unchanged.
            Assert.Single(centre.Notifications);
            dialogs.Answer = ButtonResult.Yes;
            centre.DeleteAllCommand.Execute();
            Assert.Empty(centre.Notifications);
            Assert.Empty(manager.GetNotificationCenterNotifications());
            // Delete all clears only the centre; the scan notification, which was never listed
            // there, remains in the manager.
            Assert.NotNull(manager.GetLatestNotification(NotificationType.Scan));
        }

        [Fact]
        public void TrayShowsPostedNotificationsOneAtATimeItsButtonsActAndTelemetryRecordsThem()
        {
            using var test = NewContainer();
            test.Container.ResolveNotificationService();
            test.Resolve<ITrayNotificationTelemetryService>();
            var shown = new List<string>();
            test.Resolve<ICustomTrayNotificationService>().NotificationDisplayed += shown.Add;
            IMainWindowNavigationPayload opened = null;
            test.Resolve<IEventAggregator>().GetEvent<MainWindowOpenRequested>().Subscribe(p => opened = p);
            var factory = test.Resolve<ICustomTrayNotificationsFactory>();
            var manager = test.Resolve<INotificationsManager>();
            var scan = new ScanNotification("ScanCompleteNotification", false, false, true);
            var prompt = new RtpActionPromptedNotification("GeneralBlockNotification", new RTPActionPromptedDetails { MessageId = 7, ThreatName = "PUP.Optional.Bar", ObjectName = "/tmp/bar.exe" });
            manager.Add(scan);
            manager.Add(prompt);
            // Only the scan pop-up is displayed; the prompt waits until the first pop-up has been
            // dealt with.
            Assert.Equal(new[] { scan.ID }, shown);

            // "View scan report" opens the window on the scanner panel's report.
            var popup = test.Resolve<SimpleNotificationViewModel>();
            popup.OnNotify(factory.Create(scan).NavigationParameters);
            popup.PrimaryButtonClickedCommand.Execute();
            // Dealing with the scan pop-up lets the queued prompt display.
            Assert.Equal(new[] { scan.ID, prompt.ID }, shown);
            Assert.Equal(Enums.Enums.PrimaryModalType.Scanner, Assert.IsType<MainWindowOpenEventPayload<Enums.Enums.PrimaryModalType>>(opened).ModalType);
            // The scanner opens on its scan-status tab, passed as the tab parameter.
            Assert.Equal(Enums.Enums.ScannerTab.ScanStatus, opened.NavigationParameters.GetValue<Enums.Enums.ScannerTab>("tab"));

            // "Always ignore" on a prompt excludes the object from later scans.
            popup = test.Resolve<SimpleNotificationViewModel>();
            popup.OnNotify(factory.Create(prompt).NavigationParameters);
            popup.SecondaryButtonClickedCommand.Execute();
            // The exclusion uses the object path from the prompt details.
            Assert.Contains(test.Resolve<IScannerController>().GetExclusionList(), e => e.Path == "/tmp/bar.exe");
            // Each of the two pop-ups was shown, closed and triggered once, and the shown events
            // are recorded in display order.
            Assert.Equal(new[] { "ScanCompleteNotification", "GeneralBlockNotification" }, Recorded(test, "Show Notification"));
            Assert.Equal(2, Recorded(test, "Close Notification").Count);
            Assert.Equal(2, Recorded(test, "Trigger Notification").Count);

            // Every type the factory offers gets a view and carries its notification's id.
            foreach (IRawNotification n in new IRawNotification[]
            {
                new RebootNotification("r"), new ExploitBlockedNotification("e", new ExploitBlockNotificationDetails()),
                new WebsiteBlockedNotification("w", new WebsiteBlockedNotificationDetails()), new ArwThreatNotification("a", new ARWThreatDetails(), false),
                new RtpThreatNotification("t", new RTPThreatDetails { ThreatName = "Trojan" }, true), new QuarantineItemAddedNotification("q", new QuarantineItemAddedDetails { ThreatName = "Trojan" }),
                new MwacActionPromptedNotification("m", new MwacActionPromptedDetails { ThreatName = "Malware" }), new SupportToolNotification("s", false),
                new ProtectionDisabledNotification("d"), new ScanNotification("c", true, false, false), new ScanReminderNotification("sr"),
                new VpnConnectionNotification("v", _VPNConnectionState.VPN_CONNECTION_STATE_CONNECTED), new VpnReconnectFromPauseNotification("vr"),
                new VpnAutoConnectNotification("va", _VPNAutoConnectReason.VPN_AUTO_CONNECT_REASON_WIFI_SECURITY), new UpdateNotification("u"),
                new LicenseExpiredNotification("l", TimeSpan.FromDays(3), true), new LicenseExpiredNotification("l", TimeSpan.FromDays(-3), false),
                new SecurityAdvisorNotification("sa"), new ScanNewDownloadsNotification("nd"), new TrialLifecycleNotification("lc", LifecycleNotificationType.Day2),
                new TrialResetNotification("tr"), new WelcomeToMb5Notification("wm")
            })
            {
                var parameters = factory.Create(n);
                Assert.False(string.IsNullOrEmpty(parameters.ViewName), n.GetType().Name);
                // The tray id is compared with the notification's id through its string form.
                Assert.Equal(n.ID, parameters.TrayConfiguration.Id.ToString());
            }
        }

        [Fact]
        public void InAppMessageButtonsRunTheActionTheyNameAndAMessageWithNothingToDoIsIgnored()
        {
            using var test = NewContainer();
            var message = new Message { Id = "m1", TargetId = 500000, Configuration = "IrisNotificationTemplateView", Title = "Scan now" };
            var template = new Template
            {
                CallsToAction = new List<CallToAction>
                {
                    new() { Position = 1, Name = "Scan", Action = "cta-start-scan-background" },
                    new() { Position = 2, Name = "Open", Action = "cta-show-dashboard" },
                    new() { Position = 3, Name = "Later", Action = "cta-unknown" }
                }
            };
            IMainWindowNavigationPayload opened = null;
            test.Resolve<IEventAggregator>().GetEvent<MainWindowOpenRequested>().Subscribe(p => opened = p);
            var popup = test.Resolve<IrisNotificationTemplateViewModel>();
            // The template's calls to action are placed by Position, so SecondCta is the one at
            // position 2.
            popup.OnNotify(new NavigationParameters { { "message", message }, { "template", template } });
            Assert.Equal("Open", popup.SecondCta.Name);

            popup.SecondaryButtonClickedCommand.Execute();
            // cta-show-dashboard asks for the window to open with the ShowDashboard parameter set.
            Assert.True(opened.NavigationParameters.GetValue<bool>("ShowDashboard"));
            // Reset so that any later request to open the window would be caught.
            opened = null;
            popup.TertiaryButtonClickedCommand.Execute();
            test.Resolve<IIrisCommandService>().Execute(message, null);
            test.Resolve<IIrisCommandService>().Execute(null, template.CallsToAction[1]);
            // The unknown action, a message with no call to action and a call to action with no
            // message all open nothing.
            Assert.Null(opened);

            var scans = test.Resolve<IScanService>();
            popup.PrimaryButtonClickedCommand.Execute();
            // The background-scan action starts a quick scan.
            Assert.Equal(_ScanType.SCAN_TYPE_QUICK, scans.GetScanType());
            // Waits up to about ten seconds for that scan to stop running.
            WaitFor(() => scans.GetScanState() != ScanState.ScanRunning);
        }
    }
}

