/*
 * Tests main window navigation, dashboard notification state and panel tab navigation with Prism
 * regions and small classes registered under the views' navigation names. NewContainer installs
 * InlineContext, so work posted to the UI context runs immediately on the test thread. It also
 * registers an answering dialog service, applies the caller's extra registrations, and creates the
 * database. AddRegions creates named regions in the region manager, so navigation requests and
 * direct adds have a target. Assertions then read the regions' ActiveViews and the DataContext of
 * the views that were navigated to.
 */
using PelvaZo.Core.Events;
using PelvaZo.Data.Extensions;
using PelvaZo.Events;
using PelvaZo.Interfaces;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Iris.Interfaces;
using PelvaZo.Services.Iris.Models.ControlStatementChain;
using PelvaZo.ViewModels;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using Xunit;
using static PelvaZo.Core.SecurityAdvisorEnums;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Tests
{
    public class MainWindowAndDashboardTests
    {
        /// <summary>Stand in for the dashboard views (WPF) in the main window's content region.</summary>
        private sealed class DashboardPage
        {
        }

        private sealed class ClassicDashboardPage
        {
        }

        /// <summary>Stands in for a panel's view (WPF): the regions read only its DataContext.</summary>
        private sealed class Page<T>(T dataContext)
        {
            public T DataContext { get; } = dataContext;
        }

        /// <summary>Runs what is posted to the UI thread at once, on the calling thread.</summary>
        private sealed class InlineContext : SynchronizationContext
        {
            /// <summary>
            /// Runs the callback synchronously, so posted work completes before Post returns and in
            /// call order.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => d(state);
        }

        private static TestContainer NewContainer(Action<IContainerRegistry> replace = null)
        {
            // Set before the container is built, so everything resolved afterwards finds this
            // context as current.
            SynchronizationContext.SetSynchronizationContext(new InlineContext());
            var test = new TestContainer(r =>
            {
                r.RegisterInstance<IDialogService>(new AnsweringDialogs());
                replace?.Invoke(r);
            });
            test.Container.EnsureDatabaseCreated();
            return test;
        }

        [Fact]
        public void DashboardButtonOpensTheClassicDashboardWhenItsSettingIsOn()
        {
            using var test = NewContainer(r =>
            {
                // Registered under the navigation names the dashboard button uses, so the active
                // view's type shows which dashboard was opened.
                r.RegisterForNavigation<DashboardPage>("DashboardView");
                r.RegisterForNavigation<ClassicDashboardPage>("ClassicDashboardView");
            });
            // The main window's regions; its pages (WPF) are stood in for by the two above.
            var regions = AddRegions(test, "MainWindowContentRegion", "NavigationBarRegion", "MainWindowPrimaryModalRegion", "MainWindowSecondaryModalRegion", "MainWindowTertiaryModalRegion");
            var content = regions["MainWindowContentRegion"];
            test.Resolve<MainWindowViewModel>();
            var navigationBar = test.Resolve<MainNavigationBarViewModel>();

            navigationBar.ShowDashboardCommand.Execute("buttonDashboard");
            Assert.IsType<DashboardPage>(Assert.Single(content.ActiveViews));

            // Turning on the general setting makes the next press of the same button open the
            // classic dashboard.
            test.Resolve<GeneralSettingsViewModel>().ClassicDashboardEnabled = true;
            navigationBar.ShowDashboardCommand.Execute("buttonDashboard");
            Assert.IsType<ClassicDashboardPage>(Assert.Single(content.ActiveViews));
        }

        [Fact]
        public void NotificationAreaStateFollowsTheScoreBands()
        {
            using var test = NewContainer();
            var area = test.Resolve<ClassicDashboardNotificationAreaViewModel>();
            var details = test.Resolve<SecurityAdvisorDetailsViewModel>();
            var score = test.Resolve<ITrustedAdvisorScoreService>();
            // The first pair is the fresh install's score and state, recorded before any issue is
            // ignored.
            var seen = new List<(int Score, ProtectionState State)> { (score.Score, area.State) };

            // Each ignored issue raises the score a step, from the fresh install's poor score to 100.
            foreach (var item in test.Resolve<ISecurityAdvisorService>().MonitoredItems.Where(i => i.State == ItemState.Warning).ToList())
            {
                details.IgnoreCommand.Execute(item);
                seen.Add((score.Score, area.State));
            }

            Assert.Equal(100, seen[^1].Score);
            // Bands: 80 and above is Good, 70 to 79 is Fair, below 70 is Poor; for example a score
            // of 75 must show Fair and 80 must show Good.
            Assert.All(seen, s => Assert.Equal(s.Score >= 80 ? ProtectionState.Good : s.Score >= 70 ? ProtectionState.Fair : ProtectionState.Poor, s.State));
            // Distinct keeps the order of first appearance, so this also checks that the state
            // only moves up, from Poor through Fair to Good.
            Assert.Equal(new[] { ProtectionState.Poor, ProtectionState.Fair, ProtectionState.Good }, seen.Select(s => s.State).Distinct());
        }
    
        [Fact]
        public void ScannerPanelsReportsTabOpensTheScanReportsPage()
        {
            using var test = NewContainer(r => r.RegisterForNavigation<Page<ScannerViewModel>>("ScannerView"));
            var regions = AddRegions(test, "MainWindowPrimaryModalRegion", "ScannerContentRegion");
            var pages = regions["ScannerContentRegion"];
            foreach (string page in new[] { "ScanSelectView", "ScanReportsView" })
            {
                // Each page is a plain string added under its own name, so ActiveViews returns the
                // page's name.
                pages.Add(page, page);
            }
            var window = test.Resolve<MainWindowViewModel>();

            test.Resolve<IEventAggregator>().GetEvent<DisplayPrimaryModalEvent>().Publish(PrimaryModalType.Scanner);
            // The scanner's view model is read from the view that the primary modal event
            // navigated to.
            var scanner = Assert.IsType<Page<ScannerViewModel>>(Assert.Single(regions["MainWindowPrimaryModalRegion"].ActiveViews)).DataContext;
            // Opening with no parameters shows the scan-select page with the scan-status tab
            // selected.
            Assert.Equal(("ScanSelectView", (int)ScannerTab.ScanStatus), (pages.ActiveViews.Single(), scanner.SelectedTabIndex));

            // Changing the tab index navigates the scanner's inner region to the reports page.
            scanner.SelectedTabIndex = (int)ScannerTab.ScanReports;
            Assert.Equal("ScanReportsView", pages.ActiveViews.Single());
            Assert.True(window.IsPrimaryModalDisplayed);
        }

        [Fact]
        public void ShowQuarantineMessageActionOpensTheDetectionHistoryPanelOnItsQuarantineTab()
        {
            using var test = NewContainer(r => r.RegisterForNavigation<Page<DetectionHistoryPanelViewModel>>("EventLogView"));
            var regions = AddRegions(test, "MainWindowPrimaryModalRegion", "DetectionHistoryContentRegion");
            foreach (string page in new[] { "QuarantinedItemsView", "DetectionHistoryPageView" })
            {
                regions["DetectionHistoryContentRegion"].Add(page, page);
            }
            var events = test.Resolve<IEventAggregator>();
            // What App does with a request to open the window on a primary modal (it needs WPF).
            events.GetEvent<MainWindowOpenRequested>().Subscribe(p => events.GetEvent<DisplayPrimaryModalEvent>()
                .Publish(((IMainWindowOpenEventPayload<PrimaryModalType>)p).ModalType, p.NavigationParameters));
            test.Resolve<MainWindowViewModel>();

            // The action name decides what runs; the message needs only an id here.
            test.Resolve<IIrisCommandService>().Execute(new Message { Id = "m1" }, new CallToAction { Action = "cta-show-quarantine" });

            var panel = Assert.IsType<Page<DetectionHistoryPanelViewModel>>(Assert.Single(regions["MainWindowPrimaryModalRegion"].ActiveViews)).DataContext;
            // The panel opens on the quarantined-items tab and its inner region shows the matching
            // page.
            Assert.Equal((int)DetectionHistoryTab.QuarantinedItems, panel.SelectedTabIndex);
            Assert.Equal("QuarantinedItemsView", regions["DetectionHistoryContentRegion"].ActiveViews.Single());
        }

        private static IRegionCollection AddRegions(TestContainer test, params string[] names)
        {
            var regions = test.Resolve<IRegionManager>().Regions;
            foreach (string name in names)
            {
                regions.Add(new Region(name));
            }
            return regions;
        }
    }
}
