/*
 * Drives view models, services and repositories through the program's container with no WPF.
 * Regions are bare Prism Region objects that hold view models, events are observed by subscribing
 * to the aggregator, and outgoing HTTP goes to a Server listener on a free loopback port. Started
 * gives each test a container with its database created and no synchronization context, so awaited
 * work resumes on the thread pool while the test blocks on a semaphore. Stored analytics events
 * are read back through the repository, and a second TestContainer on the same database file
 * stands for a restart.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using PelvaZo.Core.Enums;
using PelvaZo.Core.Events;
using PelvaZo.Core.Interfaces;
using PelvaZo.Core.Models;
using PelvaZo.Data;
using PelvaZo.Data.Extensions;
using PelvaZo.Data.Repositories;
using PelvaZo.Engine;
using PelvaZo.Events;
using PelvaZo.Services.Interfaces;
using PelvaZo.ViewModels;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using Xunit;

namespace PelvaZo.Tests
{
    public class TutorialAndDataTests
    {
        /// <summary>
        /// Region name under which SecondaryRegion adds its bare Region to the region manager.
        /// </summary>
        private const string Secondary = "MainWindowSecondaryModalRegion";

        [Fact]
        public void TutorialStepsStayWithinTheStepsAndLeaveAtEitherEnd()
        {
            using var test = Started();
            var (region, events) = (SecondaryRegion(test), test.Resolve<IEventAggregator>());
            // closed counts secondary-modal close requests; dashboard counts only navigation
            // requests whose page is Dashboard.
            var (closed, dashboard) = (0, 0);
            events.GetEvent<CloseSecondaryModalEvent>().Subscribe(() => closed++);
            events.GetEvent<MainContentRegionNavigationRequested>().Subscribe(p => dashboard += p.NavigationPage == MainNavigationPage.Dashboard ? 1 : 0);
            // The welcome page is added and active, and the steps page is added inactive, so
            // LetsGoCommand has a view to activate.
            var welcome = Show<WelcomeTutorialViewModel>(test, region, "WelcomeTutorialView");
            var steps = test.Resolve<TutorialStepsViewModel>();
            region.Add(steps, "TutorialStepsView");

            // Showing a step reads the image from Application.Current (WPF), so moving within the
            // steps is followed through the code; the steps and both ends run here.
            welcome.LetsGoCommand.Execute("btnLetsGo");
            Assert.Same(steps, region.ActiveViews.Single());
            // Only ordinals 0 and 3 are flagged first or last, so the steps run from 0 to 3.
            Assert.Equal(new[] { 0, 3 }, steps.StepItems.Where(s => s.IsFirst || s.IsLast).Select(s => s.Ordinal));
            (steps.TutorialStep, steps.IsLastStep) = (3, true);
            steps.NextStepCommand.Execute("btnNext");
            Assert.Equal((3, 1, 1), (steps.TutorialStep, closed, dashboard));

            // At step 0, Back stays at 0 and makes the welcome page active again.
            steps.TutorialStep = 0;
            region.Add(welcome, "WelcomeTutorialView");
            steps.BackCommand.Execute("btnBack");
            Assert.Equal(0, steps.TutorialStep);
            Assert.Same(welcome, region.ActiveViews.Single());

            var later = test.Resolve<CheckTutorialLaterViewModel>();
            region.Add(later, "CheckTutorialLaterView");
            // Skip shows the check-later page, whose dashboard button closes the modal a second
            // time and stores one Close DashboardTutorial event.
            welcome.SkipTutorialCommand.Execute("btnSkip");
            Assert.Same(later, region.ActiveViews.Single());
            later.GoToTheDashboardCommand.Execute("btnDashboard");
            Assert.Equal(2, closed);
            Assert.Single(Events(test), e => e.EventType == "Close DashboardTutorial");
        }

        [Fact]
        public void NewsSignUpRefusesAMalformedAddressAndPostsAGoodOne()
        {
            using var test = Started();
            using var server = new Server(HttpStatusCode.OK);
            var events = test.Resolve<IEventAggregator>();
            // Released by either a content navigation request or a primary modal close, so each
            // Wait covers whichever way the sign-up ends.
            var finished = new SemaphoreSlim(0);
            events.GetEvent<MainContentRegionNavigationRequested>().Subscribe(_ => finished.Release());
            events.GetEvent<ClosePrimaryModalEvent>().Subscribe(() => finished.Release());
            var signUp = test.Resolve<HearLatestCybersecurityViewModel>();

            signUp.Email = "someone@";
            // The indexer returns the validation error for the named property: non-null here, null
            // for the good address.
            Assert.NotNull(signUp[nameof(signUp.Email)]);
            signUp.GetStartedCommand.Execute("btnGetStarted");
            Assert.True(finished.Wait(TimeSpan.FromSeconds(15)));
            // The malformed address still ends the flow, but nothing reaches the server.
            Assert.Empty(server.Requests);

            signUp.Email = "someone@example.com";
            Assert.Null(signUp[nameof(signUp.Email)]);
            signUp.GetStartedCommand.Execute("btnGetStarted");
            Assert.True(finished.Wait(TimeSpan.FromSeconds(15)));
            // The good address is posted once to the onboarding path, with the address in the
            // body.
            Assert.Equal("/email/onboarding", server.Requests.Single().Path);
            Assert.Contains("someone@example.com", server.Requests.Single().Body);
        }

        [Fact]
        public void OtherAppsDeviceSummaryAndSupportToolPages()
        {
            var dialogs = new List<IDialogParameters>();
            // RecordingDialogs keeps each dialog's parameters in dialogs and shows nothing, so the
            // error dialogs are checked by their automationID at the end.
            using var test = Started(new RecordingDialogs(dialogs));
            var region = SecondaryRegion(test);
            var (events, closed) = (test.Resolve<IEventAggregator>(), new SemaphoreSlim(0));
            events.GetEvent<CloseSecondaryModalEvent>().Subscribe(() => closed.Release());
            var primaryClosed = 0;
            events.GetEvent<ClosePrimaryModalEvent>().Subscribe(() => primaryClosed++);

            var selectOs = Show<SelectOSViewModel>(test, region, "SelectOSView");
            var download = test.Resolve<DownloadDraberiaViewModel>();
            region.Add(download, "DownloadDraberiaView");
            selectOs.AndroidCommand.Execute("btnAndroid");
            // Android leads to the download page with its QR code shown; a Mac page opened through
            // navigation parameters hides it.
            Assert.Equal((SupportedOS.Android, true), (download.OS, download.ShowQRCode));
            var mac = test.Resolve<DownloadDraberiaViewModel>();
            mac.OnNavigatedTo(new NavigationContext(region, "DownloadDraberiaView", new NavigationParameters { { "os", SupportedOS.Mac } }));
            Assert.False(mac.ShowQRCode);
            download.CloseCommand.Execute("btnClose");
            test.Resolve<DeviceSummaryViewModel>().CloseModalCommand.Execute();
            // Only the device summary's close goes to the primary modal; the download page's close
            // is a secondary-modal close and releases closed.
            Assert.Equal(1, primaryClosed);
            Assert.True(test.Resolve<LearnViewModel>().IsNavigationTarget(null));

            // The support tool download is refused, then cut off: each time the error dialog is
            // shown, the page closes and no file is left to be launched as the tool next time.
            using var server = new Server(HttpStatusCode.NotFound);
            using var cutOff = new Server(HttpStatusCode.OK, cutOff: true);
            string home = Environment.GetEnvironmentVariable("HOME");
            // HOME points at the container's temporary folder during this part and is put back in
            // finally.
            Environment.SetEnvironmentVariable("HOME", Path.GetDirectoryName(test.DatabasePath));
            try
            {
                string tool = Path.Combine(test.Resolve<IOSFacilities>().GetDownloadsFolderLocation(), "MB-SupportTool.exe");
                Directory.CreateDirectory(Path.GetDirectoryName(tool));
                // A file of that name already there, signed by no trusted publisher, is not launched.
                File.WriteAllText(tool, "not the tool");
                // Takes the release left by the download page's close above, so each wait in the
                // loop counts only its own page's close.
                Assert.True(closed.Wait(TimeSpan.FromSeconds(5)));
                // First a server that answers 404, then one that cuts the body off. After each Yes
                // the page must close, and the tool path must hold no file, including the one
                // written above.
                foreach (string url in new[] { server.Url, cutOff.Url })
                {
                    Environment.SetEnvironmentVariable(EnvironmentService.SupportToolUrlVariable, url + "supporttool");
                    test.Resolve<SELTANIAConfirmationViewModel>().YesCommand.Execute("btnYes");
                    Assert.True(closed.Wait(TimeSpan.FromSeconds(15)));
                    Assert.False(File.Exists(tool), url);
                }

                // One error dialog per server, told apart from other dialogs by the automationID
                // parameter.
                Assert.Equal(new[] { "dialogDownloadSupportToolError", "dialogDownloadSupportToolError" }, dialogs.Select(d => ((DialogParameters)d)["automationID"]));
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", home);
                Environment.SetEnvironmentVariable(EnvironmentService.SupportToolUrlVariable, null);
            }
        }

        [Fact]
        public void AnalyticsBatchIsRemovedOnceSentAndKeptWhenRefused()
        {
            // A refusing server leaves the one event stored and an accepting one removes it; each
            // pass gets its own container and server.
            foreach (var (status, kept) in new[] { (HttpStatusCode.InternalServerError, 1), (HttpStatusCode.OK, 0) })
            {
                using var test = Started();
                using var server = new Server(status);
                test.Resolve<IAmplitudeService>().AddEvent("Open Dashboard", null);
                Assert.Single(Events(test));

                test.Resolve<IAmplitudeApi>().Configure();
                test.Resolve<IAmplitudeService>().Configure();
                // Received is released after each answer, so this waits until the batch has been
                // answered.
                Assert.True(server.Received.Wait(TimeSpan.FromSeconds(15)));
                Assert.Equal("/analytics", server.Requests.Single().Path);
                Assert.Contains("Open Dashboard", server.Requests.Single().Body);
                // Removal follows the answer, so the count is polled for up to five seconds; the
                // short sleep then checks that it does not change afterwards.
                Assert.True(SpinWait.SpinUntil(() => Events(test).Count == kept, TimeSpan.FromSeconds(5)));
                Thread.Sleep(200);
                Assert.Equal(kept, Events(test).Count);
            }
        }

        [Fact]
        public void BrowserGuardCountsWindowLayoutAndDamagedDatabase()
        {
            using var test = Started();
            var guard = test.Resolve<IBrowserGuardService>();
            // The service's private BrowserGuardDetectionCountUpdated delegate is read by
            // reflection and called directly to feed it counts.
            var report = (Action<BrowserGuardDetectionCount>)typeof(MWACService)
                .GetField("BrowserGuardDetectionCountUpdated", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(test.Resolve<IMWACService>());
            report(new BrowserGuardDetectionCount { Malware = 2, Scams = 1 });
            report(new BrowserGuardDetectionCount { Malware = 3, AdsTrackers = 4 });
            report(new BrowserGuardDetectionCount { Malware = 9, TimeStamp = DateTime.UtcNow.AddDays(-40) });
            // The 40-day-old count falls outside the 7-day window: malware 2 + 3 = 5, scams 1, ads
            // and trackers 4.
            var week = guard.GetDetectionsCount(7);
            Assert.Equal((5, 1, 4), (week.Malware, week.Scams, week.AdsTrackers));
            Assert.Equal(1, guard.RemoveDetectionsCount());

            test.Resolve<IWindowLayoutService>().SetCurrentWindowLayout(new WindowLayout { Top = 10, Left = 20, Width = 900, Height = 700, Maximized = true, DeviceName = @"\\.\DISPLAY1" });
            // A second container on the same database file must read back the layout the first one
            // saved.
            using (var restarted = new TestContainer(databasePath: test.DatabasePath))
            {
                var layout = restarted.Resolve<IWindowLayoutService>().GetCurrentWindowLayout();
                Assert.Equal((10d, 20d, 900d, 700d, true), (layout.Top, layout.Left, layout.Width, layout.Height, layout.Maximized));
            }

            // Pooled connections are dropped so the next access opens the file again and sees the
            // overwrite.
            SqliteConnection.ClearAllPools();
            // 4096 bytes of text replace the database file, so the next read throws.
            File.WriteAllText(test.DatabasePath, new string('x', 4096));
            var damaged = Assert.ThrowsAny<Exception>(() => test.Resolve<IWindowLayoutService>().GetCurrentWindowLayout());
            // HandleDbException accepts the failure; afterwards the layout reads as null and the
            // detection counts are gone.
            Assert.True(test.Resolve<IDbIntegrityService>().HandleDbException(damaged));
            Assert.Null(test.Resolve<IWindowLayoutService>().GetCurrentWindowLayout());
            Assert.Equal(0, guard.GetDetectionsCount(7).Malware);
        }

        private static TestContainer Started(IDialogService dialogs = null)
        {
            // Awaited continuations go to the thread pool, not to xunit's context.
            SynchronizationContext.SetSynchronizationContext(null);
            // Given dialogs, the replace callback registers that instance for IDialogService after
            // the program's own registrations.
            var test = dialogs == null ? new TestContainer() : new TestContainer(r => r.RegisterInstance<IDialogService>(dialogs));
            test.Container.EnsureDatabaseCreated();
            return test;
        }

        private static Region SecondaryRegion(TestContainer test)
        {
            // A Region built without any view lets navigation run with no window.
            var region = new Region(Secondary);
            test.Resolve<IRegionManager>().Regions.Add(region);
            return region;
        }

        // The view model stands for its view in the region, so navigation reaches it without WPF.
        private static T Show<T>(TestContainer test, Region region, string viewName)
        {
            var viewModel = test.Resolve<T>();
            region.Add(viewModel, viewName);
            region.Activate(viewModel);
            return viewModel;
        }

        private static List<Services.Metrics.AmplitudeEvent> Events(TestContainer test)
            => test.Resolve<IAmplitudeRepository>().GetAllPaged(100, e => true).SelectMany(p => p.Result).ToList();

        /// <summary>
        /// Records each dialog's parameters and never calls the callback, so callers get no result.
        /// </summary>
        private sealed class RecordingDialogs(List<IDialogParameters> shown) : IDialogService
        {
            public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback) => shown.Add(parameters);
        }

        /// <summary>
        /// The servers behind the engine on a free local port, answering every request with one status
        /// (or with a body cut off partway).
        /// </summary>
        private sealed class Server : IDisposable
        {
            private readonly HttpListener _listener = new();

            public Server(HttpStatusCode status, bool cutOff = false)
            {
                // Port 0 makes the OS pick a free loopback port, and the probe is stopped so the
                // HttpListener can bind that port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = $"http://localhost:{((IPEndPoint)probe.LocalEndpoint).Port}/";
                probe.Stop();
                _listener.Prefixes.Add(Url);
                _listener.Start();
                // Pointing EngineSettings.ServerUrlVariable here sends the code under test to this
                // listener; Dispose clears it.
                Environment.SetEnvironmentVariable(EngineSettings.ServerUrlVariable, Url);
                // Answers requests one at a time while the listener runs, recording each path and
                // body before setting the status.
                _ = Task.Run(async () =>
                {
                    while (_listener.IsListening)
                    {
                        var context = await _listener.GetContextAsync();
                        Requests.Add((context.Request.Url.AbsolutePath, new StreamReader(context.Request.InputStream).ReadToEnd()));
                        context.Response.StatusCode = (int)status;
                        if (cutOff)
                        {
                            // The answer promises two bytes and the connection drops after one.
                            context.Response.ContentLength64 = 2;
                            context.Response.OutputStream.Write(new byte[1]);
                            context.Response.Abort();
                        }
                        else
                        {
                            context.Response.Close();
                        }

                        // Released only after the answer is sent or aborted, so a Wait on Received
                        // means the response is over.
                        Received.Release();
                    }
                });
            }

            public string Url { get; }

            public List<(string Path, string Body)> Requests { get; } = new();

            public SemaphoreSlim Received { get; } = new(0);

            /// <summary>
            /// The variable is cleared before closing, so containers built later do not point at a
            /// closed listener.
            /// </summary>
            public void Dispose()
            {
                Environment.SetEnvironmentVariable(EngineSettings.ServerUrlVariable, null);
                _listener.Close();
            }
        }
    }
}
