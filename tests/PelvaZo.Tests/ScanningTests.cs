/*
 * Tests that drive the scanner, dashboard and detection view models through a TestContainer,
 * resolving services and view models and checking what they show. Scans start either from
 * view-model commands or directly through IScanService. WaitFor then polls the service until it
 * reports Finished, so assertions run only after the scan. HandOnScanStates republishes the
 * service's ScanStateChanged on ScanStateOrPhaseChangedEvent, which is how cards that listen on
 * the aggregator follow a scan. Threat files hold TestString and live in folders under the
 * directory of the container's database, made by NewFolder and WriteTestFile.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using Draberia.Protection.Interop;
using PelvaZo.Data.Extensions;
using PelvaZo.Engine;
using PelvaZo.Events;
using PelvaZo.Interfaces;
using PelvaZo.Models;
using PelvaZo.Models.NotificationModels;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Notifications;
using PelvaZo.ViewModels;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using Xunit;
using static PelvaZo.Enums.Enums;
using static PelvaZo.Tests.TestEvents;

namespace PelvaZo.Tests
{
    public class ScanningTests
    {
        // The anti-malware test string, joined at run time like the engine stand-in does.
        internal static readonly string TestString = string.Concat(@"X5O!P%@AP[4\PZX54(P^)7CC)7}$", "EICAR-STANDARD-ANTIVIRUS-TEST-FILE!", "$H+H*");

        /// <summary>
        /// xUnit makes a new instance for each test, so every test installs InlineContext on its
        /// own thread. Work posted to the context then runs before the publishing call returns, and
        /// the assertions that follow see the update.
        /// </summary>
        public ScanningTests() => SynchronizationContext.SetSynchronizationContext(new InlineContext());

        [Fact]
        public void DashboardCardsShowAndFollowTheirServices()
        {
            using var container = new TestContainer();
            var card = container.Resolve<ScannerCardViewModel>();
            var advisor = container.Resolve<SecurityAdvisorCardViewModel>();
            var rtpCard = container.Resolve<RealTimeProtectionCardViewModel>();
            var devices = container.Resolve<SecurityAdvisorOtherDevicesCardViewModel>();
            var changed = new List<string>();
            // Every property name rtpCard raises is recorded, so a later step can check that
            // Status never changed when protection was started.
            rtpCard.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
            // This is the text shown before any scan has been run.
            Assert.Equal("Start your first scan", card.LastScan);
            // Each change of a running scan's phase shows the phase it brings.
            var texts = new List<string>();
            card.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(ScannerCardViewModel.LastScan))
                {
                    texts.Add(card.LastScan);
                }
            };
            // Publishing straight on the aggregator, before HandOnScanStates is wired, shows that
            // the card's LastScan text follows the phase alone: StartupItems gives the first text
            // and FileSystem the second.
            var stateOrPhase = container.Resolve<IEventAggregator>().GetEvent<ScanStateOrPhaseChangedEvent>();
            stateOrPhase.Publish((ScanState.InProgress, _ScanPhase.StartupItems));
            stateOrPhase.Publish((ScanState.InProgress, _ScanPhase.FileSystem));
            Assert.Equal(new[] { "Scanning startup items...", "Scanning files..." }, texts);
            Assert.False(advisor.HasFirstScan);
            Assert.False(rtpCard.IsLicensed);
            Assert.True(rtpCard.ShowPremiumBadge);
            // A null navigation service is enough, since only the target name is given.
            devices.OnNavigatedTo(new NavigationContext(null, "ClassicSecurityAdvisorOtherDevicesCardView"));
            Assert.True(devices.ShowPromotionalMessage);
            Assert.False(container.Resolve<ClassicDashboardNotificationAreaViewModel>().IsLicensed);

            // This must be wired before the scan starts. Without it the card gets no state changes
            // from the service, and the wait for Completed below would time out.
            HandOnScanStates(container);
            container.Resolve<IRTPService>().StartProtection();
            // An empty folder gives a short scan with nothing found. That is still a first scan,
            // which changes LastScan and HasFirstScan.
            RunScan(container, NewFolder(container, "empty"));

            Assert.DoesNotContain(nameof(RealTimeProtectionCardViewModel.Status), changed); // the free engine refuses the start
            // RunScan has already waited for the service to reach Finished, so this wait is for
            // the card's own ScanState.
            WaitFor(() => card.ScanState == ScanState.Completed);
            Assert.True(card.ShowAdvancedScanButton);
            Assert.Equal("Last scan: today", card.LastScan);
            Assert.True(advisor.HasFirstScan);
            var opened = Record<DisplayPrimaryModalEvent, IPrimaryModalEventPayload>(container);
            // Executing the command should publish exactly one primary modal, for the detection
            // history panel.
            container.Resolve<DetectionHistoryCardViewModel>().DetectionHistoryCommand.Execute("cardDetectionHistory");
            Assert.Equal(PrimaryModalType.DetectionHistoryPanel, Assert.Single(opened).ModalType);
        }

        [Fact]
        public void ClassicDashboardFillsItsCardRegions()
        {
            using var container = new TestContainer();
            var regionManager = container.Resolve<IRegionManager>();
            // Each card view stands in the region already, so no window has to be made.
            var names = new[] { "ClassicScanner", "ClassicDetectionHistory", "ClassicRealTimeProtection", "ClassicVPN", "ClassicSecurityAdvisorOtherDevices" };
            // The region name is the card name plus "DashboardRegion", except for the
            // other-devices card, whose region is the name plus "Region". The notification area
            // makes six regions in all.
            var regions = names.Select(n => (Region: new Region(n == "ClassicSecurityAdvisorOtherDevices" ? n + "Region" : n + "DashboardRegion"), View: n + "CardView"))
                .Append((Region: new Region("ClassicDashboardNotificationArea"), View: "ClassicDashboardNotificationAreaView")).ToList();
            foreach (var (region, view) in regions)
            {
                regionManager.Regions.Add(region);
                // A plain object is added under the view's name, so region lookups by view name
                // find an entry without any WPF view.
                region.Add(new object(), view);
            }

            container.Resolve<ClassicDashboardViewModel>().OnNavigatedTo(new NavigationContext(null, "ClassicDashboardView"));

            // Assert.Single fails if any of the six regions has no active view or more than one.
            Assert.All(regions, r => Assert.Single(r.Region.ActiveViews));
        }

        [Fact]
        public void ThreatScanFindsTheTestFileWhichIsQuarantinedFromTheThreatsPage()
        {
            using var container = new TestContainer();
            container.Container.EnsureDatabaseCreated();
            container.Resolve<ScanNotificationModel>();
            // A threat scan walks the temp folder two levels deep: the test folder is one of them.
            string threat = WriteTestFile(Folder(container), "threat.txt");
            var scan = container.Resolve<IScanService>();

            // Run from the card with no configuration, this starts a threat scan, as the type
            // check below confirms.
            container.Resolve<ScannerCardViewModel>().ScanCommand.Execute("buttonScan");
            WaitFor(() => scan.GetScanState() == ScanState.Finished);

            Assert.Equal(_ScanType.SCAN_TYPE_THREAT, scan.GetScanType());
            Assert.True(scan.GetScanDetails().NumObjectsScanned > 0);
            var threats = container.Resolve<ScanThreatsViewModel>();
            threats.OnNavigatedTo(new NavigationContext(null, "ScanThreatsView"));
            // Location holds the full path written above, and the threat name is the one
            // ScanService exposes for the test string.
            Assert.Contains(threats.Threats, t => t.Location == threat && t.ThreatName == ScanService.TestThreatName);
            Assert.True(threats.ItemsScanned > 0);
            var notifications = container.Resolve<INotificationsManager>();
            WaitFor(() => notifications.GetLatestNotification(NotificationType.Scan) is ScanNotification { HasDetections: true });

            // Every row starts selected, so quarantining removes the file and leaves a single
            // quarantine item whose ObjectPath is that path.
            threats.QuarantineCommand.Execute();
            WaitFor(() => threats.Threats.Count == 0);
            Assert.False(File.Exists(threat));
            Assert.Single(container.Resolve<ICleanService>().GetQuarantineItems(), id => container.Resolve<ICleanService>().GetQuarantineData(id, out _).ObjectPath == threat);
        }

        [Fact]
        public async Task CustomScanOfAFolderLeavesASkippedThreatAndShowsTheResults()
        {
            // Every dialog is answered Yes, so the skip-threats confirmation shown during
            // quarantine goes ahead.
            var dialogs = new AnsweringDialogs { Answer = ButtonResult.Yes };
            using var container = new TestContainer(r => r.RegisterInstance<IDialogService>(dialogs));
            string folder = NewFolder(container, "custom");
            string quarantined = WriteTestFile(folder, "a.txt"), skipped = WriteTestFile(folder, "b.txt");
            File.WriteAllText(Path.Combine(folder, "clean.txt"), "nothing here");
            var scan = container.Resolve<IScanService>();

            var configure = container.Resolve<ConfigureCustomScanViewModel>();
            // The first tree node whose path is a prefix of the folder is used as the root to
            // check the folder under.
            configure.TreeModel.First(d => folder.StartsWith(d.DirectoryPath)).AddCheckedFolders(new List<string> { folder });
            configure.StartCustomScanCommand.Execute("buttonScan");
            WaitFor(() => scan.GetScanState() == ScanState.Finished);

            // The folder holds three files: a.txt, b.txt and clean.txt. Two of them hold
            // TestString, which gives the two detections checked next.
            Assert.Equal(3, scan.GetScanDetails().NumObjectsScanned);
            var threats = container.Resolve<ScanThreatsViewModel>();
            threats.OnNavigatedTo(new NavigationContext(null, "ScanThreatsView"));
            Assert.Equal(2u, threats.DetectionsCount);
            var row = threats.Threats.Single(t => t.Location == skipped);
            row.IsSelected = false;
            // Unticking the b.txt row and then raising the checkbox command leaves one threat
            // unselected. That is what makes quarantine ask through SkipThreatsDialog.
            threats.CheckboxStateCommand.Execute(false);
            threats.QuarantineCommand.Execute();
            Assert.Equal("SkipThreatsDialog", dialogs.Names.Last());
            // The list empties even though b.txt stays on disk, so skipped rows leave the list
            // too.
            WaitFor(() => threats.Threats.Count == 0);
            Assert.False(File.Exists(quarantined));
            Assert.True(File.Exists(skipped));

            var results = container.Resolve<ScanResultsViewModel>();
            await results.OnNavigatedToAsync(new NavigationContext(null, "ScanResultsView"));
            Assert.Equal(_ScanType.SCAN_TYPE_CUSTOM, results.ScanType);
            // The results page gives its counts as strings: a.txt was quarantined and b.txt was
            // ignored.
            Assert.Equal("1", results.DetectionsQuarantined);
            Assert.Equal("1", results.DetectionsIgnored);
            Assert.True(results.HasLastScan);
        }

        [Fact]
        public void QuickScanFromTheAdvancedScannerWalksTheTempFolderTop()
        {
            using var container = new TestContainer();
            // This file goes straight into the top of the temp folder, outside the container's
            // folder, so the GUID in its name keeps runs apart. The finally block deletes it.
            string threat = WriteTestFile(Path.GetTempPath(), $"pelvazo-quick-{Guid.NewGuid():N}.txt");
            string deeper = WriteTestFile(Folder(container), "deeper.txt");
            try
            {
                var scan = container.Resolve<IScanService>();
                container.Resolve<AdvancedScannerViewModel>().QuickScanCommand.Execute("buttonQuick");
                WaitFor(() => scan.GetScanState() == ScanState.Finished);

                Assert.Equal(_ScanType.SCAN_TYPE_QUICK, scan.GetScanType());
                // The name of each detected threat is collected, for indexes 0 up to
                // NumThreatsDetected minus one.
                var found = Enumerable.Range(0, (int)scan.GetScanDetails().NumThreatsDetected).Select(i => scan.GetThreatDetails((uint)i).ObjectName).ToList();
                Assert.Contains(threat, found);
                // deeper.txt lies one folder further down, so a quick scan that keeps to the temp
                // folder's top must not report it.
                Assert.DoesNotContain(deeper, found);
            }
            finally
            {
                File.Delete(threat);
            }
        }

        [Fact]
        public void ScheduledCustomScanIsCreatedListedAndEdited()
        {
            using var container = new TestContainer();
            var controller = container.Resolve<IScannerController>();
            string folder = NewFolder(container, "scheduled");
            // Each wizard step is navigated with the parameters of the last secondary modal
            // published, which is how the steps pass state to each other here.
            var shown = Record<DisplaySecondaryModalEvent, ISecondaryModalEventPayload>(container);
            // The IDs taken before the wizard runs let Except find the one new scan.
            var before = controller.GetScheduledScanIDs();

            container.Resolve<ScheduleScanViewModel>().CustomScanCommand.Execute();
            var configure = container.Resolve<ScheduleScanConfigureViewModel>();
            configure.OnNavigatedTo(new NavigationContext(null, "ScheduleScanConfigureView", shown.Last().NavigationParameters));
            configure.TreeModel.First(d => folder.StartsWith(d.DirectoryPath)).AddCheckedFolders(new List<string> { folder });
            configure.NextCommand.Execute();
            Assert.Equal(SecondaryModalType.ScheduleScanTimeDate, shown.Last().ModalType);
            var timeDate = container.Resolve<ScheduleScanTimeDateViewModel>();
            timeDate.OnNavigatedTo(new NavigationContext(null, "ScheduleScanTimeDateView", shown.Last().NavigationParameters));
            // This is tomorrow at 09:00. The frequency is not set, and the assertion below expects
            // daily.
            timeDate.StartDateTime = DateTime.Today.AddDays(1).AddHours(9);
            timeDate.ScheduleScanCommand.Execute();

            string id = Assert.Single(controller.GetScheduledScanIDs().Except(before));
            var listed = controller.GetScheduledScan(id);
            Assert.Equal((_ScanType.SCAN_TYPE_CUSTOM, DateTime.Today.AddDays(1).AddHours(9), _ScheduleFrequency.SCHEDULE_FREQUENCY_DAILY),
                (listed.ScanType, listed.StartTime, listed.Frequency));
            Assert.Equal(string.Join("|", new[] { folder }), string.Join("|", controller.GetScheduledScanParams(id).GetCustomScanPaths()));

            // Editing starts from the listed scan, the way the scheduler list hands it on.
            var edit = new NavigationParameters
            {
                { "scanType", listed.ScanType }, { "scanToEdit", listed },
                { "scanParameters", controller.CreateScanParameters(_ScanType.SCAN_TYPE_CUSTOM) }, { "origScanParameters", controller.GetScheduledScanParams(id) }
            };
            configure = container.Resolve<ScheduleScanConfigureViewModel>();
            configure.OnNavigatedTo(new NavigationContext(null, "ScheduleScanConfigureView", edit));
            configure.ScanWithinArchives = false;
            configure.NextCommand.Execute();
            timeDate = container.Resolve<ScheduleScanTimeDateViewModel>();
            timeDate.OnNavigatedTo(new NavigationContext(null, "ScheduleScanTimeDateView", shown.Last().NavigationParameters));
            Assert.True(timeDate.EditingMode);
            // Two hours later gives tomorrow at 11:00, which is checked after saving. The archive
            // switch and the unchanged folder list are checked too.
            timeDate.StartDateTime = timeDate.StartDateTime.AddHours(2);
            timeDate.ScheduleScanCommand.Execute();

            Assert.Equal(DateTime.Today.AddDays(1).AddHours(11), controller.GetScheduledScan(id).StartTime);
            Assert.False(controller.GetScheduledScanParams(id).ScanArchives);
            Assert.Equal(new[] { folder }, controller.GetScheduledScanParams(id).GetCustomScanPaths());
        }

        [Fact]
        public void RootkitScanWithoutTheSystemDriveIsRefusedWithItsErrorDialog()
        {
            var dialogs = new AnsweringDialogs { Answer = ButtonResult.OK };
            using var container = new TestContainer(r => r.RegisterInstance<IDialogService>(dialogs));
            string folder = NewFolder(container, "rootkit");
            var configure = container.Resolve<ConfigureCustomScanViewModel>();
            configure.TreeModel.First(d => folder.StartsWith(d.DirectoryPath)).AddCheckedFolders(new List<string> { folder });
            // Asking for rootkits while only a plain folder is checked is what the scan refuses.
            configure.ScanForRootkits = true;

            configure.StartCustomScanCommand.Execute("buttonScan");

            // Exactly one dialog is shown, and the scan service never leaves INACTIVE.
            var (name, parameters) = Assert.Single(dialogs.Shown);
            Assert.Equal("SimpleDialog", name);
            Assert.Equal("dialogCustomScanError", parameters.GetValue<string>("automationID"));
            Assert.Equal(ScanState.INACTIVE, container.Resolve<IScanService>().GetScanState());
        }

        [Fact]
        public void PausedScanResumesFromTheScannerCard()
        {
            using var container = new TestContainer();
            string folder = NewFolder(container, "many");
            // With 300 files the scan still has work left when it is paused at its start.
            for (int i = 0; i < 300; i++)
            {
                File.WriteAllText(Path.Combine(folder, $"{i}.txt"), "nothing here");
            }

            var scan = (ScanService)container.Resolve<IScanService>();
            HandOnScanStates(container);
            var card = container.Resolve<ScannerCardViewModel>();
            var parameters = scan.GetScanParameters(_ScanType.SCAN_TYPE_CUSTOM);
            parameters.AddCustomScanPath(folder);
            // The engine pauses the scan as soon as it has started, before any file is walked.
            bool paused = false;
            // This handler is added after HandOnScanStates, so on InProgress the card gets that
            // state first and the pause follows. The flag stops the scan being paused again when
            // resuming brings InProgress back.
            scan.ScanStateChanged += state =>
            {
                if (state == ScanState.InProgress && !paused)
                {
                    paused = true;
                    scan.PauseScan();
                }
            };
            scan.StartScan(parameters);
            // Because of InlineContext, the card already shows the pause when StartScan returns.
            Assert.Equal(ScanState.Paused, card.ScanState);
            Assert.Equal("Scan paused", card.LastScan);
            Thread.Sleep(100);
            // After a short sleep, the service itself reports PAUSING_FORCED, while the card still
            // shows Paused.
            Assert.Equal(ScanState.PAUSING_FORCED, scan.GetScanState());

            card.ResumeCommand.Execute("buttonResume");
            WaitFor(() => scan.GetScanState() == ScanState.Finished);
            // Every one of the 300 files is counted once the resumed scan finishes.
            Assert.Equal(300, scan.GetScanDetails().NumObjectsScanned);
        }

        [Fact]
        public void DetectionsModalClosesWhenItsListEmpties()
        {
            using var container = new TestContainer();
            int closed = 0;
            container.Resolve<IEventAggregator>().GetEvent<CloseSecondaryModalEvent>().Subscribe(() => closed++);
            // Two rows, with ids "0" and "1". The view model is given this collection and follows
            // changes to it.
            var list = new ObservableCollection<ScanThreatsDataModel>
            {
                new(ScanService.TestThreatName, _ScanObjectType.FILE, "/a", "0"),
                new(ScanService.TestThreatName, _ScanObjectType.FILE, "/b", "1")
            };
            var detections = container.Resolve<ScanDetectionsViewModel>();
            detections.OnNavigatedTo(new NavigationContext(null, "ScanDetectionsView", new NavigationParameters { { "threats", list } }));

            list.RemoveAt(0);
            // Removing the first row leaves a count of one and no close.
            Assert.Equal((1, 0), (detections.DetectionCount, closed));
            list.RemoveAt(0);
            // Removing the last row empties the list, and the modal is closed exactly once.
            Assert.Equal(1, closed);
        }

        /// <summary>
        /// The directory that holds the container's database, used as the base for every test
        /// folder.
        /// </summary>
        private static string Folder(TestContainer container) => Path.GetDirectoryName(container.DatabasePath);

        /// <summary>A folder with a sibling, so that checking it in a folder tree does not check its parent too.</summary>
        internal static string NewFolder(TestContainer container, string name)
        {
            // Directory.CreateDirectory returns the existing directory if it is already there, so
            // calling this twice with the same container works.
            Directory.CreateDirectory(Path.Combine(Folder(container), "sibling"));
            return Directory.CreateDirectory(Path.Combine(Folder(container), name)).FullName;
        }

        /// <summary>Hands the scan service's changes on as App does (App is a WPF application, not run here).</summary>
        private static void HandOnScanStates(TestContainer container)
        {
            var scan = container.Resolve<IScanService>();
            var changed = container.Resolve<IEventAggregator>().GetEvent<ScanStateOrPhaseChangedEvent>();
            // The phase is read at the moment each state change arrives, not when the scan
            // started.
            scan.ScanStateChanged += state => changed.Publish((state, scan.GetScanPhase()));
        }

        internal static string WriteTestFile(string folder, string name)
        {
            string path = Path.Combine(folder, name);
            // WriteAllText replaces any file already at that path.
            File.WriteAllText(path, TestString);
            return path;
        }

        internal static void RunScan(TestContainer container, string folder)
        {
            var scan = container.Resolve<IScanService>();
            var parameters = scan.GetScanParameters(_ScanType.SCAN_TYPE_CUSTOM);
            parameters.AddCustomScanPath(folder);
            scan.StartScan(parameters);
            // This blocks until the service reports Finished, failing through WaitFor after 30
            // seconds.
            WaitFor(() => scan.GetScanState() == ScanState.Finished);
        }

        internal static void WaitFor(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            // The check is repeated every 20 ms. Once 30 seconds have passed, the assertion fails
            // with "timed out".
            while (!done())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(30), "timed out");
                Thread.Sleep(20);
            }
        }

        /// <summary>Runs posted work at once, so UI-thread subscribers are called in order.</summary>
        private sealed class InlineContext : SynchronizationContext
        {
            /// <summary>
            /// Send is not overridden. The base SynchronizationContext already runs it on the
            /// calling thread, so both paths are synchronous.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => d(state);
        }
    }
}
