/*
 * Runs the detection-history pages end to end against a TestContainer. Each test writes copies of
 * the test string into a "scanned" folder beside the container's database. ScanAndQuarantine then
 * runs a custom scan of that folder and has the clean service quarantine every hit, after which
 * the test resolves a view model and runs its commands. AnsweringDialogs records the ids of the
 * dialogs shown and gives back a set answer, so restore confirmations, errors and the tamper
 * password prompt can be checked. WaitFor polls for state that scans, cleans and restores reach on
 * their own.
 */
using System.Diagnostics;
using System.Reflection;
using Draberia.Protection.Interop;
using PelvaZo.Engine;
using PelvaZo.Events;
using PelvaZo.Interfaces;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;
using PelvaZo.UICommon;
using PelvaZo.ViewModels;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using Xunit;
using static PelvaZo.Core.Policies.PolicyEnums.Tamper;
using static PelvaZo.Tests.TestEvents;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Tests
{
    public class DetectionHistoryTests
    {
        // The anti-malware test string, joined at run time like the engine stand-in does.
        private static readonly string TestString = string.Concat(@"X5O!P%@AP[4\PZX54(P^)7CC)7}$", "EICAR-STANDARD-ANTIVIRUS-TEST-FILE!", "$H+H*");

        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets its own dialog
        /// recorder. Each test registers it in its container as IDialogService, then reads Ids and
        /// Shown or sets Answer and Answering.
        /// </summary>
        private readonly AnsweringDialogs _dialogs = new();

        /// <summary>
        /// Puts a plain SynchronizationContext on the test thread, so code that captures
        /// SynchronizationContext.Current finds a context instead of null.
        /// </summary>
        public DetectionHistoryTests() => SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());

        [Fact]
        public void QuarantineListsNewestFirstRestoresAndDeletes()
        {
            using var container = new TestContainer(r => r.RegisterInstance<IDialogService>(_dialogs));
            // Both files hold the test string, so the scan must report exactly two threats. Their
            // paths are kept for the final existence check.
            var (first, second) = (TestFile(container, "a.txt"), TestFile(container, "b.txt"));
            ScanAndQuarantine(container, 2);
            var clean = container.Resolve<ICleanService>();
            var page = container.Resolve<QuarantinedItemsViewModel>();
            page.OnNavigatedTo(new NavigationContext(null, "QuarantinedItemsView"));

            // The page lists items in the reverse of the service's order, newest first. The date
            // comparison on the next line confirms this for the two entries.
            Assert.Equal(clean.GetQuarantineItems().Reverse(), page.QuarantinedItems.Select(i => i.Id));
            Assert.True(page.QuarantinedItems[0].Date > page.QuarantinedItems[1].Date);
            // Nothing is ticked yet, so Restore is disabled.
            Assert.False(page.RestoreCommand.CanExecute("buttonRestore"));

            var restored = page.QuarantinedItems[0];
            restored.IsSelected = true;
            // The tick is followed by CheckboxStateCommand, as a checkbox click would do, before
            // Restore is asked to run.
            page.CheckboxStateCommand.Execute(true);
            page.RestoreCommand.Execute("buttonRestore");
            // The restore runs in the background. IsRestoring turns false when it ends, and
            // WaitFor gives it up to 30 seconds.
            WaitFor(() => !page.IsRestoring);
            // Exactly one dialog, the restore confirmation, was shown during the whole restore.
            Assert.Equal("dialogRestoreQuarantinedItemsConfirmation", Assert.Single(_dialogs.Ids));
            Assert.DoesNotContain(restored, page.QuarantinedItems);
            // The restored item leaves the list, and its file is back at its original path with
            // the test string unchanged.
            Assert.Equal(TestString, File.ReadAllText(restored.ObjectPath));

            // CheckAll ticks the one remaining item. Delete then removes it from the page, from
            // the clean service and from the Quarantine folder beside the database.
            page.CheckAll = true;
            page.DeleteCommand.Execute("buttonDelete");
            Assert.Empty(page.QuarantinedItems);
            Assert.Empty(clean.GetQuarantineItems());
            Assert.Empty(Directory.GetFiles(Path.Combine(Path.GetDirectoryName(container.DatabasePath), "Quarantine")));
            // Of the two original files, only the restored one exists again.
            Assert.Single(new[] { first, second }, File.Exists);
        }

        [Fact]
        public void ARestoreOntoAnOccupiedPathShowsTheErrorDialog()
        {
            using var container = new TestContainer(r => r.RegisterInstance<IDialogService>(_dialogs));
            string threat = TestFile(container, "a.txt");
            ScanAndQuarantine(container, 1);
            // Writing a new file at the threat's old path after quarantine leaves the restore
            // target occupied.
            File.WriteAllText(threat, "a new file in its place");
            var page = container.Resolve<QuarantinedItemsViewModel>();

            page.CheckAll = true;
            page.RestoreCommand.Execute("buttonRestore");
            // Two dialogs are expected: the confirmation first, then the error at index 1.
            WaitFor(() => _dialogs.Shown.Count == 2);

            Assert.Equal("dialogUnableToRestoreQuarantinedItemsError", _dialogs.Ids.ElementAt(1));
            Assert.False(page.IsRestoring);
            // After the failure the item stays listed but unticked, and the file written in its
            // place is not overwritten.
            Assert.False(page.QuarantinedItems.Single().IsSelected);
            Assert.Equal("a new file in its place", File.ReadAllText(threat));
        }

        [Fact]
        public void ARefusedRestoreEnds()
        {
            using var container = new TestContainer(r => r.RegisterInstance<IDialogService>(_dialogs));
            TestFile(container, "a.txt");
            TestFile(container, "b.txt");
            ScanAndQuarantine(container, 2);
            var clean = container.Resolve<ICleanService>();
            var page = container.Resolve<QuarantinedItemsViewModel>();

            // The ticked item is deleted elsewhere while the user confirms: the engine refuses the restore.
            var deleted = page.QuarantinedItems[0];
            deleted.IsSelected = true;
            page.CheckboxStateCommand.Execute(true);
            // The handler runs while the confirmation is open. It deletes the ticked item's
            // quarantine entry, so the restore that follows has nothing to restore.
            _dialogs.Answering = (_, _) =>
            {
                clean.DeleteQuarantineItems(_ClientType.CLIENTTYPE_GUI, "PelvaZo", new[] { deleted.Id }, out _, out _);
                return null;
            };
            // The assertions follow Execute directly, without WaitFor, so the error dialog must
            // already be the last one shown when Execute returns.
            page.RestoreCommand.Execute("buttonRestore");
            // Cleared so that no later dialog deletes anything again.
            _dialogs.Answering = null;
            Assert.Equal("dialogRestoreQuarantinedItemsError", _dialogs.Ids.Last());
            Assert.False(page.IsRestoring);
        }

        // The save dialog's answer (FileDialogResult) holds a Windows Forms type, which does not load
        // in the test host, so SaveCommand cannot run here: the export is tested from the step after
        // the dialog, the report text written through IFileDialogService as SaveCommand writes it.
        [Fact]
        public async Task ScanReportsAreListedOpenedExportedAndDeleted()
        {
            using var container = new TestContainer(r => r.RegisterInstance<IDialogService>(_dialogs));
            string threat = TestFile(container, "a.txt");
            ScanAndQuarantine(container, 1);
            var reports = container.Resolve<ScanReportsViewModel>();
            // Record collects every DisplaySecondaryModalEvent payload, so the report that
            // ViewReportCommand asks to open can be inspected.
            var opened = Record<DisplaySecondaryModalEvent, ISecondaryModalEventPayload>(container);
            await reports.OnNavigatedToAsync(new NavigationContext(null, "ScanReportsView"));

            // One scan produced exactly one report.
            reports.ViewReportCommand.Execute(Assert.Single(reports.ScanReports));
            Assert.Equal(SecondaryModalType.ScanReport, Assert.Single(opened).ModalType);
            var report = container.Resolve<ScanReportViewModel>();
            // The report page is navigated with the parameters the event carried.
            await report.OnNavigatedToAsync(new NavigationContext(null, "ScanReportView", opened[0].NavigationParameters));
            // One threat was detected and quarantined, none was ignored, and one threat is listed.
            Assert.Equal((1, 1, 0, 1), (report.ItemsDetected, report.ItemsQuarantined, report.ItemsIgnored, report.Threats));
            Assert.Equal(threat, Assert.Single(report.ReportThreats).ObjectPath);
            Assert.Equal(("Custom scan", "Free"), (report.ScanType, report.LicenseType));
            Assert.True(report.ItemsScanned > 0);
            Assert.EndsWith(".json", report.LogFile);

            // The export is written under the database folder, from the same report path the list
            // shows.
            string path = reports.ScanReports[0].ReportPath;
            string exported = Path.Combine(Path.GetDirectoryName(container.DatabasePath), "report.txt");
            var details = await container.Resolve<IHistoryService>().GetReportDetailsAsync(path);
            // GenerateReport formats the details as text, and SaveFileAsync writes it to the
            // chosen path.
            await container.Resolve<IFileDialogService>().SaveFileAsync(exported, ReportUtils.GenerateReport(details));
            string text = File.ReadAllText(exported);
            Assert.StartsWith("Scan Report", text);
            Assert.Contains(ScanService.TestThreatName, text);
            Assert.Contains(threat, text);

            // Deleting the report empties the list, and the history service then returns null for
            // its path.
            reports.DeleteCommand.Execute(reports.ScanReports[0]);
            Assert.Empty(reports.ScanReports);
            Assert.Null(await container.Resolve<IHistoryService>().GetReportDetailsAsync(path));
        }

        // The stand-in's real-time protection detects nothing by itself: the report it would file on
        // a detection is handed to the engine's history stand-in directly.
        [Fact]
        public async Task TheRealTimeProtectionReportOpensFromTheHistory()
        {
            using var container = new TestContainer(r => r.RegisterInstance<IDialogService>(_dialogs));
            TestFile(container, "a.txt");
            ScanAndQuarantine(container, 1);
            string blocked = Path.Combine(Path.GetTempPath(), "blocked.exe");
            // Add is non-public on HistoryService, so it is called through reflection. The report
            // is dated one minute ahead, which makes it newer than the scan's report.
            typeof(HistoryService).GetMethod("Add", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(container.Resolve<HistoryService>(), new object[]
            {
                new HistoryReport<ReportDetails>
                {
                    // Real-time reports are filed in the Reports folder beside the database.
                    FilePath = Path.Combine(Path.GetDirectoryName(container.DatabasePath), "Reports", "rtp-1.json"),
                    Type = _CCHistoryLogType.Malware,
                    ReportContent = new ReportDetails
                    {
                        Id = "rtp-1",
                        DetectionDateTime = DateTime.UtcNow.AddMinutes(1),
                        Threats = new[] { new Threat { ThreatID = 7, ThreatName = "Trojan.Test", MainTrace = new ThreatTrace { ObjectType = "file", ObjectPath = blocked, ActionTaken = "quarantined" } } }
                    }
                }
            });
            var history = container.Resolve<DetectionHistoryViewModel>();
            var opened = Record<DisplaySecondaryModalEvent, ISecondaryModalEventPayload>(container);
            await history.OnNavigatedToAsync(new NavigationContext(null, "DetectionHistoryPageView"));

            // Newest first: the real-time entry, one minute ahead, comes before the scan.
            Assert.Equal(new[] { "Real-time protection", "Scan" }, history.HistoryItems.Select(i => i.DetectionType));
            history.ViewReportCommand.Execute(history.HistoryItems[0]);
            // A real-time entry opens the RTPReport modal, not the ScanReport one.
            Assert.Equal(SecondaryModalType.RTPReport, Assert.Single(opened).ModalType);
            var report = container.Resolve<RTPReportViewModel>();
            await report.OnNavigatedToAsync(new NavigationContext(null, "RTPReportView", opened[0].NavigationParameters));
            // Title, threat name, location and id all come from the report's first threat and its
            // MainTrace.
            Assert.Equal(("Report: Malware blocked", "Trojan.Test", blocked, 7), (report.Title, report.Threat, report.Location, report.ID));
            Assert.Equal(("rtp-1.json", "Malware details"), (report.LogFile, report.DetailsHeader));

            // A report the engine filed without threats opens with its date and details.
            string empty = Path.Combine(Path.GetDirectoryName(container.DatabasePath), "Reports", "rtp-2.json");
            // A fixed UTC time lets the page's conversion to local time be compared exactly.
            var detected = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            typeof(HistoryService).GetMethod("Add", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(container.Resolve<HistoryService>(), new object[]
            {
                new HistoryReport<ReportDetails> { FilePath = empty, Type = _CCHistoryLogType.Malware, ReportContent = new ReportDetails { Id = "rtp-2", DetectionDateTime = detected } }
            });
            report = container.Resolve<RTPReportViewModel>();
            // The page is opened directly with filePath and rootTelemetry parameters rather than
            // through the history list.
            await report.OnNavigatedToAsync(new NavigationContext(null, "RTPReportView", new NavigationParameters { { "filePath", empty }, { "rootTelemetry", "DetectionHistory" } }));
            // With no threats, Threat stays null while the date, log file name and details header
            // still appear.
            Assert.Equal((detected.ToLocalTime(), (string)null, "rtp-2.json", "Malware details"), (report.Date, report.Threat, report.LogFile, report.DetailsHeader));
        }

        [Fact]
        public void TabsShowTheirPagesAndALockedTabFallsBackToTheFirstOpenOne()
        {
            using var container = new TestContainer(r => r.RegisterInstance<IDialogService>(_dialogs));
            // The pages are views (WPF): named placeholders stand in the region for them.
            var region = new Region("DetectionHistoryContentRegion");
            // Named string placeholders, keyed by view name, stand in the region for the WPF
            // views.
            container.Resolve<IRegionManager>().Regions.Add(region);
            foreach (string page in new[] { "QuarantinedItemsView", "AllowListView", "DetectionHistoryPageView", "DetectionOverviewView" })
            {
                region.Add(page, page);
            }
            // Single fails the test unless exactly one view is active.
            string Shown() => (string)region.ActiveViews.Single();
            var policies = container.Resolve<IPoliciesService>();
            (policies.RestrictAccess, policies.Password, policies.ProtectedAreas) = (true, "secret", (uint)(TamperProtectionAreaMask.Quarantine | TamperProtectionAreaMask.ScanHistory));
            var panel = container.Resolve<DetectionHistoryPanelViewModel>();
            try
            {
                // Opening on the History tab shows the history page. The dialog count checked
                // below shows that no prompt appeared here either.
                panel.OnNavigatedTo(new NavigationContext(null, "DetectionHistoryView", new NavigationParameters { { "tab", DetectionHistoryTab.History } }));
                Assert.Equal("DetectionHistoryPageView", Shown());

                // The allow list tab asks for its own lock only: a locked scan history leaves it open.
                panel.SelectedTabIndex = (int)DetectionHistoryTab.AllowList;
                panel.CheckTamperProtectionCommand.Execute((int)DetectionHistoryTab.AllowList);
                Assert.Equal(("AllowListView", 0), (Shown(), _dialogs.Shown.Count));

                // A wrong password keeps the quarantine tab locked: the panel moves to the allow list.
                _dialogs.Answer = ButtonResult.Cancel;
                panel.SelectedTabIndex = (int)DetectionHistoryTab.QuarantinedItems;
                panel.CheckTamperProtectionCommand.Execute((int)DetectionHistoryTab.QuarantinedItems);
                // The password prompt is the only dialog shown so far.
                Assert.Equal("TamperProtectionPasswordDialog", Assert.Single(_dialogs.Ids));
                // The panel falls back to the allow list tab, the first tab not locked.
                Assert.Equal(((int)DetectionHistoryTab.AllowList, "AllowListView"), (panel.SelectedTabIndex, Shown()));

                // The right password opens it.
                _dialogs.Answer = ButtonResult.OK;
                panel.SelectedTabIndex = (int)DetectionHistoryTab.QuarantinedItems;
                panel.CheckTamperProtectionCommand.Execute((int)DetectionHistoryTab.QuarantinedItems);
                Assert.Equal(((int)DetectionHistoryTab.QuarantinedItems, "QuarantinedItemsView"), (panel.SelectedTabIndex, Shown()));
                // Once the quarantine tab is unlocked, setting SelectedTabIndex alone switches the
                // region to the overview, with no check command.
                panel.SelectedTabIndex = (int)DetectionHistoryTab.DetectionOverview;
                Assert.Equal("DetectionOverviewView", Shown());
            }
            finally
            {
                // Runs in finally so the restricted-access settings are cleared even when an
                // assertion fails.
                TamperProtectionUtils.ResetTamperProtectionConfig(policies);
            }
        }

        private static string TestFile(TestContainer container, string name)
        {
            // Creates the "scanned" folder beside the database if needed. Every test file goes
            // there, so a scan of that folder sees all files written so far.
            string path = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(container.DatabasePath), "scanned")).FullName, name);
            File.WriteAllText(path, TestString);
            return path;
        }

        /// <summary>Scans the test folder and quarantines what it finds, as the threats page does.</summary>
        private static void ScanAndQuarantine(TestContainer container, int threats)
        {
            var scan = container.Resolve<IScanService>();
            // A custom scan with the scanned folder as its only path.
            var parameters = scan.GetScanParameters(_ScanType.SCAN_TYPE_CUSTOM);
            parameters.AddCustomScanPath(Path.Combine(Path.GetDirectoryName(container.DatabasePath), "scanned"));
            scan.StartScan(parameters);
            WaitFor(() => scan.GetScanState() == ScanState.Finished);
            // The threat count must match before anything is cleaned.
            Assert.Equal(threats, (int)scan.GetScanDetails().NumThreatsDetected);
            var clean = container.Resolve<ICleanService>();
            // Queues every intermediate result for cleaning. The quarantine count reaching threats
            // marks the clean as done.
            clean.QueueClean(_ClientType.PELVAZO_CLIENT, "PelvaZo", scan.GetIntermediateScanResults());
            WaitFor(() => clean.GetQuarantineItems().Count() == threats);
        }

        private static void WaitFor(Func<bool> done)
        {
            // Checks the condition every 20 ms and fails the test with "timed out" once 30 seconds
            // have passed.
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(30), "timed out");
                Thread.Sleep(20);
            }
        }
    }
}
