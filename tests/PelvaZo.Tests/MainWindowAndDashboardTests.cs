using PelvaZo.Data.Extensions;
using PelvaZo.Services.Interfaces;
using PelvaZo.ViewModels;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using Xunit;
using static PelvaZo.Core.SecurityAdvisorEnums;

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

        /// <summary>Runs what is posted to the UI thread at once, on the calling thread.</summary>
        private sealed class InlineContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => d(state);
        }

        private static TestContainer NewContainer(Action<IContainerRegistry> replace = null)
        {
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
                r.RegisterForNavigation<DashboardPage>("DashboardView");
                r.RegisterForNavigation<ClassicDashboardPage>("ClassicDashboardView");
            });
            // The main window's regions; its pages (WPF) are stood in for by the two above.
            var regions = test.Resolve<IRegionManager>().Regions;
            foreach (var name in new[] { "MainWindowContentRegion", "NavigationBarRegion", "MainWindowPrimaryModalRegion", "MainWindowSecondaryModalRegion", "MainWindowTertiaryModalRegion" })
            {
                regions.Add(new Region(name));
            }
            var content = regions["MainWindowContentRegion"];
            test.Resolve<MainWindowViewModel>();
            var navigationBar = test.Resolve<MainNavigationBarViewModel>();

            navigationBar.ShowDashboardCommand.Execute("buttonDashboard");
            Assert.IsType<DashboardPage>(Assert.Single(content.ActiveViews));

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
            var seen = new List<(int Score, ProtectionState State)> { (score.Score, area.State) };

            // Each ignored issue raises the score a step, from the fresh install's poor score to 100.
            foreach (var item in test.Resolve<ISecurityAdvisorService>().MonitoredItems.Where(i => i.State == ItemState.Warning).ToList())
            {
                details.IgnoreCommand.Execute(item);
                seen.Add((score.Score, area.State));
            }

            Assert.Equal(100, seen[^1].Score);
            Assert.All(seen, s => Assert.Equal(s.Score >= 80 ? ProtectionState.Good : s.Score >= 70 ? ProtectionState.Fair : ProtectionState.Poor, s.State));
            Assert.Equal(new[] { ProtectionState.Poor, ProtectionState.Fair, ProtectionState.Good }, seen.Select(s => s.State).Distinct());
        }
    }
}
