/*
 * Drives the scanner pages and the scan tray popup through view models resolved from a fresh
 * TestContainer, with a real scan engine underneath. Tests open the select and advanced pages,
 * start quick and custom scans, follow progress, and edit a stored schedule down to fewer folders.
 * They also check popup icons and buttons, opening the results page, and an auto-clean
 * notification. Record, WaitFor, NewFolder, WriteTestFile and RunScan come from the statically
 * imported ScanningTests and TestEvents. Record collects an event's payloads so later assertions
 * can read which modals or windows were requested, and WaitFor polls until a scan state or
 * notification appears.
 */
using Draberia.Protection.Interop;
using PelvaZo.Core.Events;
using PelvaZo.Core.Interfaces;
using PelvaZo.Data.Extensions;
using PelvaZo.Events;
using PelvaZo.Interfaces;
using PelvaZo.Models.NotificationModels;
using PelvaZo.NotificationFactories;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Notifications;
using PelvaZo.TrayNotifications.ViewModels;
using PelvaZo.ViewModels;
using Prism.Regions;
using Xunit;
using static PelvaZo.Enums.Enums;
using static PelvaZo.Tests.TestEvents;
using static PelvaZo.Tests.ScanningTests;

namespace PelvaZo.Tests
{
    public class ScannerPagesTests
    {

        /// <summary>
        /// xUnit builds a new instance for each test, so this clears any SynchronizationContext
        /// another test left on the thread. View models here then see no current context.
        /// </summary>
        public ScannerPagesTests() => SynchronizationContext.SetSynchronizationContext(null);

        [Fact]
        public void QuickScanStartsFromTheAdvancedScannerTheSelectPageOpens()
        {
            using var container = new TestContainer();
            var shown = Record<DisplaySecondaryModalEvent, ISecondaryModalEventPayload>(container);
            var scan = container.Resolve<IScanService>();

            // The card's Advanced scan opens the Select page with "showAdvancedScanSelect".
            container.Resolve<ScanSelectViewModel>().OnNavigatedTo(new NavigationContext(null, "ScanSelectView",
                new NavigationParameters { { "showAdvancedScanSelect", true } }));
            Assert.Equal(SecondaryModalType.AdvancedScanner, Assert.Single(shown).ModalType);
            container.Resolve<AdvancedScannerViewModel>().QuickScanCommand.Execute("buttonQuick");
            // The scan runs on the engine's own thread, so the test polls until it reports
            // Finished before reading the type.
            WaitFor(() => scan.GetScanState() == ScanState.Finished);

            Assert.Equal(_ScanType.SCAN_TYPE_QUICK, scan.GetScanType());
        }

        [Fact]
        public void CustomScanStartsFromTheSelectPageAndFindsTheTestFile()
        {
            using var container = new TestContainer();
            string folder = NewFolder(container, "custom");
            string threat = WriteTestFile(folder, "threat.txt");
            var shown = Record<DisplaySecondaryModalEvent, ISecondaryModalEventPayload>(container);
            var scan = container.Resolve<IScanService>();
            var select = container.Resolve<ScanSelectViewModel>();
            // Without the flag, navigation publishes nothing. The advanced page opens only through
            // the command.
            select.OnNavigatedTo(new NavigationContext(null, "ScanSelectView"));
            Assert.Empty(shown);

            select.AdvancedScanCommand.Execute("buttonAdvanced");
            container.Resolve<AdvancedScannerViewModel>().CustomScanCommand.Execute("buttonCustom");
            Assert.Equal(new[] { SecondaryModalType.AdvancedScanner, SecondaryModalType.ConfigureCustomScan }, shown.Select(s => s.ModalType));
            var configure = container.Resolve<ConfigureCustomScanViewModel>();
            // The first tree root whose path is a prefix of the new folder receives that folder as
            // checked, which makes the folder the custom scan's only target.
            configure.TreeModel.First(d => folder.StartsWith(d.DirectoryPath)).AddCheckedFolders(new List<string> { folder });
            configure.StartCustomScanCommand.Execute("buttonScan");
            WaitFor(() => scan.GetScanState() == ScanState.Finished);

            Assert.Equal(_ScanType.SCAN_TYPE_CUSTOM, scan.GetScanType());
            // The single test file is the first threat, and its object name is the full path that
            // WriteTestFile returned.
            Assert.Equal(threat, scan.GetThreatDetails(0).ObjectName);
        }

        [Fact]
        public void ProgressPageFollowsARunningScan()
        {
            using var container = new TestContainer();
            string folder = NewFolder(container, "many");
            // The 250 clean files plus one threat give 251 scanned items. This is enough that the
            // counter is seen passing through 100 while the scan runs.
            for (int i = 0; i < 250; i++)
            {
                File.WriteAllText(Path.Combine(folder, $"{i}.txt"), "nothing here");
            }
            WriteTestFile(folder, "threat.txt");
            var progress = container.Resolve<ScanProgressViewModel>();
            progress.OnNavigatedTo(new NavigationContext(null, "ScanProgressView"));
            var counts = new List<int>();
            // Each ItemsScanned change is recorded, so counts shows the values the page reported
            // along the way, not only the final one.
            progress.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(ScanProgressViewModel.ItemsScanned))
                {
                    counts.Add(progress.ItemsScanned);
                }
            };

            RunScan(container, folder);

            Assert.Equal("Scanning files...", progress.ScanPhase);
            Assert.Contains(100, counts);
            Assert.Equal(251, progress.ItemsScanned);
            Assert.Equal(1u, progress.ThreatsFound);
        }

        [Fact]
        public void ScheduleEditedFromTheSchedulerKeepsOnlyTheTickedFolders()
        {
            using var container = new TestContainer();
            var controller = container.Resolve<IScannerController>();
            string kept = NewFolder(container, "kept"), dropped = NewFolder(container, "dropped");
            // The schedule is stored straight in the controller with two custom folders, daily
            // from tomorrow. The scheduler page must then load it as an existing entry.
            var stored = controller.CreateScanParameters(_ScanType.SCAN_TYPE_CUSTOM);
            stored.AddCustomScanPath(kept);
            stored.AddCustomScanPath(dropped);
            controller.AddScheduledScan(new ScanSchedule { StartTime = DateTime.Today.AddDays(1), Frequency = _ScheduleFrequency.SCHEDULE_FREQUENCY_DAILY }, stored);
            var shown = Record<DisplaySecondaryModalEvent, ISecondaryModalEventPayload>(container);

            var scheduler = container.Resolve<ScanSchedulerViewModel>();
            scheduler.OnNavigatedTo(new NavigationContext(null, "ScanSchedulerView"));
            string id = scheduler.ScheduledScans.Single(s => s.ScanType == _ScanType.SCAN_TYPE_CUSTOM).Id;
            scheduler.EditCommand.Execute(scheduler.ScheduledScans.Single(s => s.Id == id));
            Assert.Equal(SecondaryModalType.ScheduleScanConfigure, shown.Last().ModalType);
            var configure = container.Resolve<ScheduleScanConfigureViewModel>();
            // The configure page receives the parameters of the latest modal, which is the edit
            // modal published by EditCommand.
            configure.OnNavigatedTo(new NavigationContext(null, "ScheduleScanConfigureView", shown.Last().NavigationParameters));
            // Nodes flattens the whole tree, so every node for the dropped folder is found at any
            // depth. Each must start ticked and is then unticked.
            foreach (var node in configure.TreeModel.SelectMany(Nodes).Where(n => n.DirectoryPath == dropped))
            {
                Assert.True(node.IsChecked);
                node.IsChecked = false;
            }
            configure.NextCommand.Execute();
            var timeDate = container.Resolve<ScheduleScanTimeDateViewModel>();
            // shown.Last() is read again because NextCommand may publish the time-and-date modal
            // with its own parameters. EditingMode shows the page is updating the schedule, not
            // adding one.
            timeDate.OnNavigatedTo(new NavigationContext(null, "ScheduleScanTimeDateView", shown.Last().NavigationParameters));
            Assert.True(timeDate.EditingMode);
            timeDate.ScheduleScanCommand.Execute();

            Assert.Contains(scheduler.ScheduledScans, s => s.Id == id);
            // The schedule keeps its id, and its stored custom paths are now only the folder left
            // ticked.
            Assert.Equal(new[] { kept }, controller.GetScheduledScanParams(id).GetCustomScanPaths());
        }

        [Fact]
        public void ScanPopupShowsTheIconAndButtonsOfEachOutcome()
        {
            using var container = new TestContainer();
            var factory = container.Resolve<ICustomTrayNotificationsFactory>();
            var popup = container.Resolve<SimpleNotificationViewModel>();
            (NotificationIcon, string) Shown(bool hasDetections, bool autoClean)
            {
                popup.OnNotify(factory.Create(new ScanNotification("ScanCompleteNotification", hasDetections, autoClean, false)).NavigationParameters);
                return (popup.NotificationIcon, popup.ButtonTextPrimary);
            }

            Assert.Equal((NotificationIcon.Success, "View scan report"), Shown(false, false));
            Assert.Equal((NotificationIcon.Success, "View scan report"), Shown(true, true));
            // Only detections left uncleaned give the Error icon and "View scan results". No
            // detections, or detections that were auto-cleaned, give Success and "View scan
            // report".
            Assert.Equal((NotificationIcon.Error, "View scan results"), Shown(true, false));
        }

        [Fact]
        public void ViewScanReportOpensTheScannerOnTheResultsPage()
        {
            using var container = new TestContainer();
            RunScan(container, NewFolder(container, "clean"));
            var opened = Record<MainWindowOpenRequested, IMainWindowNavigationPayload>(container);
            var popup = container.Resolve<SimpleNotificationViewModel>();
            popup.OnNotify(container.Resolve<ICustomTrayNotificationsFactory>().Create(new ScanNotification("ScanCompleteNotification", false, false, true)).NavigationParameters);

            popup.PrimaryButtonClickedCommand.Execute();

            var payload = Assert.IsAssignableFrom<IMainWindowOpenEventPayload<PrimaryModalType>>(Assert.Single(opened));
            Assert.Equal(PrimaryModalType.Scanner, payload.ModalType);
            // The window opens the scanner panel with these parameters; its pages stand in the region.
            var region = new Region("ScannerContentRegion");
            container.Resolve<IRegionManager>().Regions.Add(region);
            foreach (string page in new[] { "ScanResultsView", "ScanThreatsView" })
            {
                region.Add(page, page);
            }
            // The scanner is navigated with the parameters carried by the open-window payload,
            // which select ScanResultsView.
            container.Resolve<ScannerViewModel>().OnNavigatedTo(new NavigationContext(null, "ScannerView", payload.NavigationParameters));
            Assert.Equal("ScanResultsView", region.ActiveViews.Single());
        }

        [Fact]
        public void AutoCleanScanPostsItsNotificationOnceCleaned()
        {
            using var container = new TestContainer();
            // The database is created first because the test reads scan notifications back through
            // the notifications manager.
            container.Container.EnsureDatabaseCreated();
            // The resolved model is discarded. Resolving it only makes it exist before the scan
            // starts.
            container.Resolve<ScanNotificationModel>();
            string folder = NewFolder(container, "autoclean");
            string threat = WriteTestFile(folder, "threat.txt");
            var scan = container.Resolve<IScanService>();
            var parameters = scan.GetScanParameters(_ScanType.SCAN_TYPE_CUSTOM);
            parameters.AddCustomScanPath(folder);
            parameters.AutoClean = true;

            scan.StartScan(parameters);

            var notifications = container.Resolve<INotificationsManager>();
            // The latest scan notification must report both detections and auto-clean. After that,
            // the threat file is expected to have been deleted.
            WaitFor(() => notifications.GetLatestNotification(NotificationType.Scan) is ScanNotification { HasDetections: true, AutoClean: true });
            Assert.False(File.Exists(threat));
        }

        /// <summary>
        /// Pre-order flattening: each node comes before all of its descendants, and a node with no
        /// children yields only itself.
        /// </summary>
        private static IEnumerable<DirectoryModel> Nodes(DirectoryModel node) => node.Children.SelectMany(Nodes).Prepend(node);
    }
}
