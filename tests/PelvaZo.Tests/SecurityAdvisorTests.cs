/*
 * Tests of the security advisor view models, run in a container that has a created database and a
 * dialog service answering with a set result. Two empty classes are registered for navigation
 * under the names of the tab views, so region navigation can create them. The tests resolve the
 * details, This PC, card and score objects. They check how items move between categories, and how
 * the score changes, when items are acted on, ignored or restored. One test points the engine's
 * server URL variable at a loopback port with no listener, then checks the free, no-connection
 * state of the other devices card and page. The variable is restored afterwards.
 */
using System.Net;
using System.Net.Sockets;
using PelvaZo.Data.Extensions;
using PelvaZo.Engine;
using PelvaZo.Events;
using PelvaZo.Interfaces;
using PelvaZo.Services;
using PelvaZo.Services.Interfaces;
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
    public class SecurityAdvisorTests
    {
        /// <summary>Stand in for the tab pages (WPF views) in the advisor's tab region.</summary>
        private sealed class ThisPcPage
        {
        }

        /// <summary>
        /// Navigating to SecurityAdvisorOtherDevicesView creates this type, and the score-card test
        /// checks for it with IsType.
        /// </summary>
        private sealed class OtherDevicesPage
        {
        }

        /// <summary>
        /// With no dialogs argument, a fresh AnsweringDialogs is registered with its default
        /// answer.
        /// </summary>
        private static TestContainer NewContainer(AnsweringDialogs dialogs = null)
        {
            // Send on a plain context runs at once on the calling thread.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var test = new TestContainer(r =>
            {
                r.RegisterInstance<IDialogService>(dialogs ?? new AnsweringDialogs());
                r.RegisterForNavigation<ThisPcPage>("SecurityAdvisorThisPcView");
                r.RegisterForNavigation<OtherDevicesPage>("SecurityAdvisorOtherDevicesView");
            });
            test.Container.EnsureDatabaseCreated();
            return test;
        }

        /// <summary>
        /// Single throws if the service holds no item of that type, or more than one.
        /// </summary>
        private static SecurityAdvisorItem Item(TestContainer test, MonitoredItem type) =>
            test.Resolve<ISecurityAdvisorService>().MonitoredItems.Single(i => i.Type == type);

        private static NavigationContext Navigation(string target) => new NavigationContext(null, target);

        [Fact]
        public void ThisPcResolvingAnItemResolvesItsCategoryAndRaisesTheScore()
        {
            using var test = NewContainer();
            var thisPc = test.Resolve<SecurityAdvisorThisPcViewModel>();
            var details = test.Resolve<SecurityAdvisorDetailsViewModel>();
            var score = test.Resolve<ITrustedAdvisorScoreService>();
            // Both pages are navigated before any check, so their category lists are filled.
            thisPc.OnNavigatedTo(Navigation("SecurityAdvisorThisPcView"));
            details.OnNavigatedTo(Navigation("SecurityAdvisorDetailsView"));

            // The stand-in's items fill the cards of their categories.
            Assert.Contains(details.CriticalIssues.Single(c => c.Card == MonitoredCard.Protection).Items, i => i.Type == MonitoredItem.WebProtection);
            Assert.Contains(details.Recommendations.Single(c => c.Card == MonitoredCard.Maintenance).Items, i => i.Type == MonitoredItem.BrowserGuard);
            Assert.False(thisPc.RecommendationsResolved);
            Assert.True(thisPc.IgnoredIssuesResolved);
            // The command on the This PC page also sets the details page's selected category,
            // which shows that the two share one selection.
            thisPc.WarningsCommand.Execute("buttonWarnings");
            Assert.Equal(MonitoredCategory.Warning, details.SelectedCategory);

            var before = score.Score;
            // Acting on BrowserGuard sets it to Ok. The This PC page sees this too, because it
            // reads the same monitored items.
            details.ActionCommand.Execute(Item(test, MonitoredItem.BrowserGuard));

            Assert.Equal(ItemState.Ok, Item(test, MonitoredItem.BrowserGuard).State);
            Assert.True(thisPc.RecommendationsResolved);
            Assert.True(score.Score > before);
            // The This PC page keeps the Warning selection after the item is resolved.
            Assert.Equal(MonitoredCategory.Warning, thisPc.SelectedCategory);
        }

        [Fact]
        public void ThisPcIgnoringAndRestoringAnItemMovesItBetweenCardsAndChangesTheScore()
        {
            var dialogs = new AnsweringDialogs();
            using var test = NewContainer(dialogs);
            var thisPc = test.Resolve<SecurityAdvisorThisPcViewModel>();
            var details = test.Resolve<SecurityAdvisorDetailsViewModel>();
            var score = test.Resolve<ITrustedAdvisorScoreService>();
            var item = Item(test, MonitoredItem.BruteForceProtection);
            var start = score.Score;
            thisPc.IgnoredIssuesCommand.Execute("buttonIgnored");

            // Ignoring first asks through a SimpleDialog. It is the only dialog shown, and with
            // the default answer the ignore goes ahead.
            details.IgnoreCommand.Execute(item);

            Assert.Equal(new[] { "SimpleDialog" }, dialogs.Names);
            Assert.Contains(item, details.IgnoredIssues.Single(c => c.Card == MonitoredCard.Protocol).Items);
            Assert.DoesNotContain(item, details.Warnings.Single(c => c.Card == MonitoredCard.Protocol).Items);
            Assert.False(thisPc.IgnoredIssuesResolved);
            // Ignoring an issue raises the score, and restoring it brings the score back to
            // exactly the starting value.
            Assert.True(score.Score > start);

            // Restoring the last ignored item empties that category, so the page turns to critical issues.
            details.RestoreCommand.Execute(item);

            Assert.Empty(details.IgnoredIssues.SelectMany(c => c.Items));
            Assert.Contains(item, details.Warnings.Single(c => c.Card == MonitoredCard.Protocol).Items);
            Assert.True(thisPc.IgnoredIssuesResolved);
            Assert.Equal(MonitoredCategory.CriticalIssue, details.SelectedCategory);
            Assert.Equal(start, score.Score);
        }

        [Fact]
        public void DetailsActionsFollowTheLicenceTheItemAndTheUsersAnswer()
        {
            // No cancels the ignore confirmation further down.
            var dialogs = new AnsweringDialogs { Answer = ButtonResult.No };
            using var test = NewContainer(dialogs);
            var details = test.Resolve<SecurityAdvisorDetailsViewModel>();
            var secondary = new List<SecondaryModalType>();
            var primary = new List<PrimaryModalType>();
            var events = test.Resolve<IEventAggregator>();
            events.GetEvent<DisplaySecondaryModalEvent>().Subscribe(p => secondary.Add(p.ModalType));
            events.GetEvent<DisplayPrimaryModalEvent>().Subscribe(p => primary.Add(p.ModalType));

            // A Premium item in the free state sends the user to the upsell and stays as it was.
            details.ActionCommand.Execute(Item(test, MonitoredItem.WebProtection));
            Assert.Equal(new[] { SecondaryModalType.GoPremium }, secondary);
            Assert.Equal(ItemState.Warning, Item(test, MonitoredItem.WebProtection).State);

            // Recent scans are resolved in the scanner.
            details.ActionCommand.Execute(Item(test, MonitoredItem.RecentScans));
            Assert.Equal(new[] { PrimaryModalType.Scanner }, primary);

            // Cancelling the confirmation leaves the item in its category.
            details.IgnoreCommand.Execute(Item(test, MonitoredItem.BrowserGuard));
            Assert.False(Item(test, MonitoredItem.BrowserGuard).Ignored);
            Assert.Empty(details.IgnoredIssues.SelectMany(c => c.Items));
        }

        [Fact]
        public void ScoreCardShowsTheScoreItsPreviousValueAndTheLockedGaugeWhenFreeAndCardsOpenTheirTab()
        {
            using var test = NewContainer();
            var card = test.Resolve<SecurityAdvisorCardViewModel>();
            var details = test.Resolve<SecurityAdvisorDetailsViewModel>();
            var score = test.Resolve<ITrustedAdvisorScoreService>();
            var opened = new List<IPrimaryModalEventPayload>();
            test.Resolve<IEventAggregator>().GetEvent<DisplayPrimaryModalEvent>().Subscribe(opened.Add);

            // The card takes the current score here, and the next score change moves this value
            // into PreviousScore.
            card.UpdateScoreCommand.Execute();
            var first = card.Score;
            Assert.Equal(score.Score, first);
            details.ActionCommand.Execute(Item(test, MonitoredItem.BrowserGuard));

            Assert.Equal(score.Score, card.Score);
            Assert.Equal(first, card.PreviousScore);
            Assert.True(card.Score > first);
            // Free: the gauge is locked from 30 up; the bands are 70 and 80.
            var ranges = UiUtils.GetProtectionScoreRanges(card.IsLicensed);
            Assert.Equal((70.0, 80.0, 30.0), (ranges.MediumStartValue, ranges.MediumEndValue, ranges.LockedStartValue));

            // Clicking a card opens the advisor panel, which shows the card's tab.
            var regions = test.Resolve<IRegionManager>();
            // The tab region has to exist before the panel is resolved and navigated, since the
            // panel shows its tab in it.
            regions.Regions.Add(new Region { Name = "SecurityAdvisorTabContentRegion" });
            var panel = test.Resolve<SecurityAdvisorViewModel>();
            card.CardClickedCommand.Execute("TrustedAdvisorCard");
            // Each card publishes a SecurityAdvisor primary modal. Its parameters choose the tab:
            // This PC for the first card, Other devices for the second.
            test.Resolve<SecurityAdvisorOtherDevicesCardViewModel>().CardClickedCommand.Execute("OtherDevicesCard");
            Assert.All(opened, o => Assert.Equal(PrimaryModalType.SecurityAdvisor, o.ModalType));
            panel.OnNavigatedTo(new NavigationContext(null, "SecurityAdvisorView", opened[0].NavigationParameters));
            Assert.IsType<ThisPcPage>(regions.Regions["SecurityAdvisorTabContentRegion"].ActiveViews.Single());
            panel.OnNavigatedTo(new NavigationContext(null, "SecurityAdvisorView", opened[1].NavigationParameters));
            Assert.IsType<OtherDevicesPage>(regions.Regions["SecurityAdvisorTabContentRegion"].ActiveViews.Single());
        }

        [Fact]
        public async Task OtherDevicesCardAndPageShowTheFailedRequestAndTheFreeState()
        {
            // Binding to port 0 gets a free port. Stopping the listener leaves nothing on that
            // port, so requests to it fail.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The previous value is kept so the finally block can put it back, even when it was
            // unset.
            var saved = Environment.GetEnvironmentVariable(EngineSettings.ServerUrlVariable);
            Environment.SetEnvironmentVariable(EngineSettings.ServerUrlVariable, $"http://localhost:{port}/");
            try
            {
                using var test = NewContainer();
                var secondary = new List<SecondaryModalType>();
                test.Resolve<IEventAggregator>().GetEvent<DisplaySecondaryModalEvent>().Subscribe(p => secondary.Add(p.ModalType));
                var card = test.Resolve<SecurityAdvisorOtherDevicesCardViewModel>();
                var page = test.Resolve<SecurityAdvisorOtherDevicesViewModel>();

                card.OnNavigatedTo(Navigation("SecurityAdvisorOtherDevicesCardView"));
                // The card sets NoConnection once its request has failed. The loop waits for that
                // for up to 20 seconds.
                var deadline = DateTime.UtcNow.AddSeconds(20);
                while (!card.NoConnection && DateTime.UtcNow < deadline)
                {
                    await Task.Delay(50);
                }
                Assert.True(card.NoConnection);
                Assert.Empty(card.OtherDevices);
                Assert.True(card.ShowPromotionalMessage);
                Assert.False(card.ShowProtectionPlans);

                await page.OnNavigatedToAsync(Navigation("SecurityAdvisorOtherDevicesView"));
                Assert.Empty(page.OtherDevices);
                Assert.False(page.ShowProtectionPlans);
                // With no devices, DevicesInformation shows the translated no-other-devices text.
                Assert.Equal(TranslationService.GetValue("NoOtherDevicesInYourSubscription"), page.DevicesInformation);

                // Without purchased seats adding a device opens nothing.
                card.AddDeviceCommand.Execute("buttonAddDevice");
                page.AddDeviceCommand.Execute("buttonAddDevice");
                Assert.Empty(secondary);
            }
            finally
            {
                Environment.SetEnvironmentVariable(EngineSettings.ServerUrlVariable, saved);
            }
        }
    }
}
