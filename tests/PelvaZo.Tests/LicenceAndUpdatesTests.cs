/*
 * Tests the licence, subscription, upsell and update-check screens while the licence is in its
 * free state. Start installs a PumpContext as the current synchronization context, builds the
 * container with an answering dialog service, and records every modal request in lists. Work the
 * view models post back stays queued until a test calls _ui.Pump, so a test can check a state
 * before pumping and the final state after it. Show and AddScreen place objects in Prism regions
 * under view names so navigation can find them. Events and CartUrl read recorded telemetry back to
 * check which store links were launched.
 */
using System.Net;
using System.Net.Sockets;
using System.Security;
using PelvaZo.Core.Events;
using PelvaZo.Core.Models;
using PelvaZo.Data.Extensions;
using PelvaZo.Data.Repositories;
using PelvaZo.Events;
using PelvaZo.Models.NotificationModels;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Notifications;
using PelvaZo.ViewModels;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using Xunit;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Tests
{
    /// <summary>
    /// Licence and subscription screens and the update check, in the free state of the licence
    /// stand-in. Its answers are posted to the caller's context: a pumping context runs them here.
    /// </summary>
    public class LicenceAndUpdatesTests : IDisposable
    {
        /// <summary>
        /// Region name used by most tests; Start creates it, and Show and AddScreen place screens
        /// in it.
        /// </summary>
        private const string Secondary = "MainWindowSecondaryModalRegion";
        /// <summary>
        /// Start makes this the current context, and anything posted to it waits in its queue until
        /// Pump.
        /// </summary>
        private readonly PumpContext _ui = new();
        /// <summary>
        /// Start's subscriptions fill these lists in publish order, so a test can compare the exact
        /// sequence of modals requested.
        /// </summary>
        private readonly List<SecondaryModalType> _modals = new();
        private readonly List<PrimaryModalType> _primaryModals = new();
        private readonly List<TertiaryModalType> _tertiaryModals = new();
        /// <summary>
        /// Every dialog is answered OK; tests read Shown to see which dialog was opened and with
        /// which parameters.
        /// </summary>
        private readonly AnsweringDialogs _dialogs = new() { Answer = ButtonResult.OK };
        /// <summary>
        /// Stays null until Start runs; Dispose uses ?. so a test that never called Start has
        /// nothing to release.
        /// </summary>
        private TestContainer _test;
        /// <summary>
        /// Counts CloseSecondaryModalEvent publications over the whole test, so each asserted value
        /// is a running total of every closing command so far.
        /// </summary>
        private int _closed;

        public void Dispose() => _test?.Dispose();

        [Fact]
        public void WellFormedKeyOrCodeIsRefusedAndTheResultShowsTheMappedError()
        {
            Start();
            // The assertions read this instance, which is placed in the secondary region under its
            // view name before activation begins.
            var result = Show<ActivationResultViewModel>(Secondary, "ActivationResultView");
            var entry = _test.Resolve<ActivateLicenseKeyOrMBCodeViewModel>();
            // The spaces around the key do not cause a format error: the entry still reaches
            // activation and ends in the invalid-key error.
            entry.LicenseKeyOrMBCode = " ABCDE-12345-FGHIJ-67890 ";
            entry.ActivateCommand.Execute("btnActivate");
            // The refusal is still queued in _ui at this point, so the result is still in its
            // activating state.
            Assert.True(result.IsActivating);
            // Runs the queued callbacks, which deliver the refusal to the result screen.
            _ui.Pump();
            Assert.True(result.IsError);
            Assert.Equal(TranslationService.GetValue("Invalidlicensekey"), result.ErrorTitle);

            // An entry with the MB- prefix is handled as a code, and its refusal maps to a
            // different error title from a key's.
            entry.LicenseKeyOrMBCode = "MB-4F7K2Q9X";
            entry.ActivateCommand.Execute("btnActivate");
            _ui.Pump();
            Assert.Equal(TranslationService.GetValue("InvalidMBCode"), result.ErrorTitle);

            // Finishing account setup (done or skipped) returns to the result.
            var setup = _test.Resolve<FinishAccountSetupViewModel>();
            setup.SetUpAccountCommand.Execute("btnSetUp");
            Assert.True(setup.EmailSent);
            // After Done the result screen is back in its activating state, so setup hands control
            // back to the activation result.
            setup.DoneCommand.Execute("btnDone");
            Assert.True(result.IsActivating);
        }

        [Fact]
        public void MalformedKeyCodeOrEmailIsCaughtByValidation()
        {
            Start();
            var entry = _test.Resolve<ActivateLicenseKeyOrMBCodeViewModel>();
            // Each entry is malformed in a different way: three groups instead of four, a
            // character that is neither a letter nor a digit, and an MB- code unlike the
            // well-formed one used above.
            foreach (var text in new[] { "ABCDE-12345-FGHIJ", "ABCD!-12345-FGHIJ-67890", "MB-12345" })
            {
                entry.LicenseKeyOrMBCode = text;
                // Indexing by property name returns that property's validation message, and the
                // command stays disabled while a message is present.
                Assert.Equal(TranslationService.GetValue("InvalidLicenseKeyOrMBCode"), entry[nameof(entry.LicenseKeyOrMBCode)]);
                Assert.False(entry.ActivateCommand.CanExecute(null));
            }
            entry.LicenseKeyOrMBCode = "";
            // An empty entry produces no message at all, not the format error.
            Assert.Null(entry[nameof(entry.LicenseKeyOrMBCode)]);

            var signIn = _test.Resolve<ActivateSubscriptionViewModel>();
            // The password is set first, so only the email decides whether sign-in can run.
            signIn.Password = Secret("secret");
            // Addresses with no top-level domain, with a space, and with a doubled dot.
            foreach (var email in new[] { "user@example", "us er@example.com", "user@example..com" })
            {
                signIn.Email = email;
                Assert.Equal(TranslationService.GetValue("InvalidEmail"), signIn[nameof(signIn.Email)]);
                Assert.False(signIn.SignInCommand.CanExecute(null));
            }
        }

        [Fact]
        public void SignInAndItsTwoFactorCodeAreRefusedAndTheResultShown()
        {
            Start();
            _test.Resolve<MainWindowViewModel>();
            var result = Show<ActivationResultViewModel>(Secondary, "ActivationResultView");
            var signIn = _test.Resolve<ActivateSubscriptionViewModel>();
            signIn.Email = " user@example.com ";
            // With a valid padded email but no password yet, sign-in stays disabled.
            Assert.False(signIn.SignInCommand.CanExecute(null));
            signIn.Password = Secret("secret");
            signIn.SignInCommand.Execute("btnSignIn");
            _ui.Pump();
            Assert.Equal(TranslationService.GetValue("SignInFailed"), result.ErrorTitle);

            var verify = _test.Resolve<Verify2FAViewModel>();
            // Only six digits enable verification: five or seven digits give InvalidCode, while
            // spaces around six digits are accepted.
            foreach (var (code, enabled) in new[] { ("12345", false), ("1234567", false), (" 123456 ", true) })
            {
                verify.AuthCode = code;
                Assert.Equal(enabled, verify.VerifyEmailCommand.CanExecute(null));
                Assert.Equal(enabled ? null : TranslationService.GetValue("InvalidCode"), verify[nameof(verify.AuthCode)]);
            }
            verify.VerifyEmailCommand.Execute("btnVerify");
            _ui.Pump();
            // Two ActivationResult requests in order: one for the refused sign-in and one for the
            // refused verification.
            Assert.Equal(new[] { SecondaryModalType.ActivationResult, SecondaryModalType.ActivationResult }, _modals);
            Assert.Equal(TranslationService.GetValue("InvalidVerificationCode"), result.ErrorTitle);
        }

        [Fact]
        public void GeneratingACodeIsRefusedWithAnErrorDialogThatLeadsToPlatformSelection()
        {
            Start();
            Show<GenerateMBCodeViewModel>(Secondary, "GenerateMBCodeView");
            // A screen with no view model, added only so that navigating to SelectOSView has a
            // view to activate.
            var selectOs = AddScreen(Secondary, "SelectOSView", null);
            var regions = _test.Resolve<IRegionManager>();
            // Navigation reaches the code view model, whose request is refused; the refusal is
            // posted, so Pump runs it.
            regions.RequestNavigate(Secondary, "GenerateMBCodeView");
            _ui.Pump();
            // Exactly one dialog is opened, and its body carries the server's return code.
            var (name, parameters) = Assert.Single(_dialogs.Shown);
            Assert.Equal("SimpleDialog", name);
            Assert.Contains("RETCODE_NO_SUBSCRIPTION_FOUND", parameters.GetValue<string>("body"));
            // After the dialog, the platform selection screen is the only active view left in the
            // region.
            Assert.Same(selectOs, Assert.Single(regions.Regions[Secondary].ActiveViews));
        }

        [Fact]
        public void MySubscriptionInTheFreeStateSendsTheUserToActivationOrTheStore()
        {
            Start();
            var page = _test.Resolve<MySubscriptionViewModel>();
            // A context with no navigation service is enough for OnNavigatedTo to read the
            // free-state licence.
            page.OnNavigatedTo(new NavigationContext(null, "MySubscriptionView"));
            Assert.Equal((false, TranslationService.GetValue("Free")), (page.IsLicensed, page.LicenseState));
            // In the free state there are no seats, no trial to deactivate and an empty expiration
            // text.
            Assert.Equal((0, false, ""), (page.TotalSeats, page.DeactivateTrialCommand.CanExecute(null), page.ExpirationDateTime));
            page.AddDeviceCommand.Execute("btnAddDevice");
            page.RenewCommand.Execute("btnRenew");
            page.UpgradeCommand.Execute("btnUpgrade");
            // Upgrade launches the cart instead of requesting a modal, so only two requests
            // appear: activation for Add device and SubscriptionExpired for Renew.
            Assert.Equal(new[] { SecondaryModalType.ActivateSubscription, SecondaryModalType.SubscriptionExpired }, _modals);
            // CartUrl finds the single Launch Cart event whose source joins the page name and the
            // button name.
            Assert.Contains("utm_campaign=mb5-my-subscription", CartUrl("MySubscriptionPage.btnUpgrade"));
        }

        [Fact]
        public void StartShowsThePremiumPageFirstThenNoExpirationDialogAndTheNewVersionWelcomeOnce()
        {
            Start();
            _test.Resolve<MainWindowViewModel>();
            // The welcome view model goes into the tertiary region, and its trial button is
            // checked at the end.
            var welcome = Show<WelcomeToMb5ViewModel>("MainWindowTertiaryModalRegion", "WelcomeToMb5View");
            var opened = _test.Resolve<IEventAggregator>().GetEvent<MainWindowOpened>();
            opened.Publish();
            _ui.Pump();
            // Before onboarding has been seen, the first opening asks only for the premium page.
            Assert.Equal(new[] { SecondaryModalType.DraberiaPremium }, _modals);

            var premium = _test.Resolve<DraberiaPremiumViewModel>();
            premium.BuyNowCommand.Execute("btnBuy");
            premium.MaybeLaterCommand.Execute("btnLater");
            Assert.Contains("utm_campaign=mb5-onboarding", CartUrl("OnboardingWizard.dialogDraberiaPremium.btnBuy"));
            // Maybe later moves on to the cybersecurity news modal, which is the last request.
            Assert.Equal(SecondaryModalType.HearLatestCybersecurity, _modals.Last());

            // Onboarding done: the licence service reports no trial or subscription ending.
            _modals.Clear();
            // Marking onboarding as seen once sends the next openings down the regular start path.
            _test.Resolve<IMBSettings>().AddOrUpdate<ApplicationSettings>(m => m.CountOnboardingSeen = 1);
            opened.Publish();
            _ui.Pump();
            opened.Publish();
            _ui.Pump();
            // Over two openings after onboarding there are no secondary modals and the welcome is
            // requested once, not twice, and the setting that asks for it ends false.
            Assert.Empty(_modals);
            Assert.Equal(new[] { TertiaryModalType.WelcomeToMb5 }, _tertiaryModals);
            Assert.False(_test.Resolve<IMBSettings>().GetModel<ApplicationSettings>().ShowWelcomeToMb5Dialog);
            // In the free state the welcome offers no trial button.
            Assert.False(welcome.ShowTrialButton);
        }

        [Fact]
        public void ExpirationDialogsInTheFreeStateOfferRenewalAndTheStore()
        {
            Start();
            var expiring = _test.Resolve<SubscriptionExpirationViewModel>();
            expiring.OnNavigatedTo(new NavigationContext(null, "SubscriptionExpirationView"));
            // In the free state the expiration view uses the about-to-end title.
            Assert.Equal(TranslationService.GetValue("SubscriptionAboutToEndTitle"), expiring.Title);
            expiring.RenewCommand.Execute("btnRenew");
            // Renew opens My Subscription as a primary modal.
            Assert.Equal(new[] { PrimaryModalType.MySubscription }, _primaryModals);

            var trial = _test.Resolve<TrialExpirationViewModel>();
            trial.OnNavigatedTo(new NavigationContext(null, "TrialExpirationView"));
            Assert.False(trial.TrialExpired);
            trial.UpgradeCommand.Execute("btnUpgrade");
            Assert.Contains("utm_campaign=mb5-dialog-expiring-trial", CartUrl("TrialExpiringDialog.btnUpgrade"));
            // Two closes so far: these are the only two commands run before this point, Renew and
            // Upgrade.
            Assert.Equal(2, _closed);

            var expired = _test.Resolve<SubscriptionExpiredViewModel>();
            // A target with no view model, so that ActivateSubscription has a view to navigate to.
            var activate = AddScreen(Secondary, "ActivateSubscriptionView", null);
            expired.MyAccountCommand.Execute("btnMyAccount");
            Assert.True(expired.MyAccountOpened);
            expired.ActivateSubscriptionCommand.Execute("btnActivate");
            // Activation replaces whatever was active, leaving this screen as the single active
            // view.
            Assert.Same(activate, Assert.Single(_test.Resolve<IRegionManager>().Regions[Secondary].ActiveViews));
        }

        [Fact]
        public void UpsellDialogsOpenTheStoreOrCloseWhenTheLicenceHasNoLink()
        {
            Start();
            var upgrade = _test.Resolve<UpgradeToPremiumViewModel>();
            // The parameters mark the feature as premium and name the source, which then begins
            // the telemetry source string checked below.
            upgrade.OnNavigatedTo(new NavigationContext(null, "UpgradeToPremiumView", new NavigationParameters { { "isPremiumFeature", true }, { "navigationSource", "dashboard" } }));
            // In the free state the dialog treats the trial as expired and shows the premium
            // upsell title.
            Assert.Equal((true, TranslationService.GetValue("UpsellPremiumTitle")), (upgrade.TrialExpired, upgrade.UpsellTitle));
            upgrade.BuyCommand.Execute("btnBuy");
            // Try premium asks for the free-trial mini wizard, which is the only modal requested
            // in this test.
            upgrade.TryPremiumCommand.Execute("btnTry");
            Assert.Contains("utm_campaign=mb5-buy-premium-dialog", CartUrl("dashboard.dialogUpgradeToPremium.btnBuy"));
            Assert.Equal(new[] { SecondaryModalType.FreeTrialMiniWizard }, _modals);

            var myAccount = _test.Resolve<UpgradeSubscriptionInMyAccountViewModel>();
            myAccount.LogInCommand.Execute("btnLogIn");
            // With no link available, logging in opens no browser.
            Assert.False(myAccount.BrowserWasOpened);
            myAccount.CompletedPurchaseCommand.Execute("btnDone");

            var devices = _test.Resolve<BuyMoreDevicesViewModel>();
            devices.OnNavigatedTo(new NavigationContext(null, "BuyMoreDevicesView", new NavigationParameters { { "navigationSource", "MySubscriptionPage" } }));
            devices.BuyCommand.Execute("btnBuy");
            devices.ManageDevicesCommand.Execute("btnManage");
            // Four closing requests in all from the six commands run above.
            Assert.Equal(4, _closed);
            var launched = Events().Where(e => e.EventType.StartsWith("Launch")).Select(e => (e.EventType, e.EventProperties.Url)).ToList();
            Assert.Equal(2, launched.Count);
            // Exactly two launches come from the six commands, and one of them opens My Account at
            // the environment's URL.
            Assert.Contains(("Launch MyAccount", _test.Resolve<IEnvironmentService>().MyAccountURL), launched);
        }

        [Fact]
        public void StartingTheTrialPostsTheEmailAndShowsTheRefusal()
        {
            Start();
            var probe = new TcpListener(IPAddress.Loopback, 0);
            // A listener on port 0 gets a free port from the system; the port is read and released
            // so HttpListener can bind to it.
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var server = new HttpListener();
            // HttpListener prefixes must end with a slash.
            server.Prefixes.Add($"http://localhost:{port}/");
            server.Start();
            // Started before the trial begins, so the first incoming request completes this task.
            var request = server.GetContextAsync();
            // Points the server URL at the local listener; the finally block clears it so later
            // tests do not see it.
            Environment.SetEnvironmentVariable("PELVAZO_SERVER_URL", $"http://localhost:{port}");
            try
            {
                _test.Resolve<MainWindowViewModel>();
                // The overlay is placed under its own view name but is backed by
                // ActivationResultViewModel, whose state is checked below.
                var overlay = Show<ActivationResultViewModel>(Secondary, "OnboardingOverlayView");
                var welcome = _test.Resolve<WelcomeToPremiumTrialViewModel>();
                welcome.OnNavigatedTo(new NavigationContext(null, "WelcomeToPremiumTrialView", new NavigationParameters { { "navigationSource", "dashboard" } }));
                welcome.Email = "user@example.com";
                welcome.StartTrialCommand.Execute("btnStart");

                // The test keeps its thread: the pumping context holds what is posted back to it.
#pragma warning disable xUnit1031
                Assert.True(request.Wait(TimeSpan.FromSeconds(15)));
                var context = request.Result;
#pragma warning restore xUnit1031
                Assert.Equal("/email/in-app-upsell", context.Request.Url.AbsolutePath);
                Assert.Contains("user@example.com", new StreamReader(context.Request.InputStream).ReadToEnd());
                // Closing the response ends the request; the trial's continuation is then posted
                // and waits until Pump.
                context.Response.Close();
                _ui.Pump();
                Assert.True(overlay.ActivatingTrial && overlay.IsError);
                Assert.EndsWith("RETCODE_NO_SUBSCRIPTION_FOUND", overlay.ErrorCode);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PELVAZO_SERVER_URL", null);
            }
        }

        [Fact]
        public void CheckForUpdatesFindsNothingNewerAndAPendingRestartRestartsTheWindow()
        {
            Start();
            // Onboarding is marked as seen first, so opening the main window takes the regular
            // path.
            _test.Resolve<IMBSettings>().AddOrUpdate<ApplicationSettings>(m => m.CountOnboardingSeen = 1);
            _test.Resolve<MainWindowViewModel>();
            _test.Resolve<UpdateNotifier>().LaunchNotifier();
            var check = Show<CheckForUpdatesViewModel>(Secondary, "CheckForUpdatesView");
            // Default options start an update check, and its result comes back through the queue.
            _test.Resolve<IEventAggregator>().GetEvent<CheckForUpdatesEvent>().Publish(new CheckForUpdatesOptions());
            _ui.Pump();
            Assert.Equal(CheckForUpdatesState.UpToDate, check.State);
            // Being up to date means no update notification was posted today.
            Assert.False(_test.Resolve<INotificationsManager>().AnyNotificationsToday(NotificationType.NotificationModule));

            var pending = _test.Resolve<CheckForUpdatesViewModel>();
            var options = new CheckForUpdatesOptions { ShowPendingRestart = true };
            // ShowPendingRestart opens the view in the restart-required state with a 30-second
            // countdown, without running a check.
            pending.OnNavigatedTo(new NavigationContext(null, "CheckForUpdatesView", new NavigationParameters { { "options", options } }));
            Assert.Equal((CheckForUpdatesState.RestartRequired, 30), (pending.State, pending.RestartCountdown));
            pending.RestartUICommand.Execute();
            // Restarting asks once to close the secondary modal; no other command in this test
            // closes anything.
            Assert.Equal(1, _closed);
        }

        /// <summary>Builds the container under the pumping context, with the main window's modal region; records the modals asked for.</summary>
        private void Start()
        {
            // Set first, so everything resolved afterwards finds _ui as the current context.
            SynchronizationContext.SetSynchronizationContext(_ui);
            _test = new TestContainer(r => r.RegisterInstance<IDialogService>(_dialogs));
            _test.Container.EnsureDatabaseCreated();
            // The secondary modal region must exist before screens are added to it or navigation
            // targets it.
            _test.Resolve<IRegionManager>().Regions.Add(new Region(Secondary));
            var events = _test.Resolve<IEventAggregator>();
            events.GetEvent<DisplaySecondaryModalEvent>().Subscribe(p => _modals.Add(p.ModalType));
            events.GetEvent<DisplayPrimaryModalEvent>().Subscribe(p => _primaryModals.Add(p.ModalType));
            events.GetEvent<DisplayTertiaryModalEvent>().Subscribe(p => _tertiaryModals.Add(p.ModalType));
            events.GetEvent<CloseSecondaryModalEvent>().Subscribe(() => _closed++);
        }

        /// <summary>Puts a view model in a region under a view name, as its (WPF) view would be.</summary>
        private T Show<T>(string region, string viewName)
        {
            var viewModel = _test.Resolve<T>();
            AddScreen(region, viewName, viewModel);
            return viewModel;
        }

        private Screen AddScreen(string region, string viewName, object viewModel)
        {
            var regions = _test.Resolve<IRegionManager>().Regions;
            // Regions that Start does not add, such as the tertiary modal region, are created on
            // first use.
            if (!regions.ContainsRegionWithName(region)) regions.Add(new Region(region));
            var screen = new Screen(viewModel);
            // Adding under a view name lets navigation by that name find the screen.
            regions[region].Add(screen, viewName);
            return screen;
        }

        private List<Services.Metrics.AmplitudeEvent> Events()
            => _test.Resolve<IAmplitudeRepository>().GetAllPaged(100, e => true).SelectMany(p => p.Result).ToList();

        private string CartUrl(string source)
            => Events().Single(e => e.EventType == "Launch Cart" && e.EventProperties.Source == source).EventProperties.Url;

        /// <summary>
        /// NetworkCredential converts the plain text into a SecureString for the password property.
        /// </summary>
        private static SecureString Secret(string text) => new NetworkCredential("", text).SecurePassword;

        /// <summary>Stands in for a view: the regions read only its DataContext.</summary>
        private sealed class Screen(object dataContext)
        {
            public object DataContext { get; } = dataContext;
        }

        /// <summary>Holds what is posted until Pump runs it, on the test's thread and in order.</summary>
        private sealed class PumpContext : SynchronizationContext
        {
            /// <summary>
            /// Concurrent because Post may be called from worker threads, such as the HTTP
            /// continuation, while the test thread pumps.
            /// </summary>
            private readonly System.Collections.Concurrent.ConcurrentQueue<(SendOrPostCallback Callback, object State)> _queue = new();

            public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));

            public void Pump()
            {
                // Drains until empty, so callbacks posted by callbacks that run during this pump
                // also run before it returns.
                while (_queue.TryDequeue(out var next))
                {
                    next.Callback(next.State);
                }
            }
        }
    }
}
