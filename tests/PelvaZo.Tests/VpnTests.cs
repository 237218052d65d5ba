/*
 * Exercises the VPN pages against IVPNService in the program's container without WPF. Each view
 * model is resolved and opened by calling OnNavigatedTo directly, and a follow-up page is opened
 * with the navigation parameters recorded from the DisplaySecondaryModalEvent that asked for it.
 * Dialogs go to an AnsweringDialogs instance whose Answer each test sets before an action that
 * asks the user, and changes are checked by reading the service back. Stored analytics events are
 * read through the repository.
 */
using System.Web;
using Draberia.Protection.Interop;
using PelvaZo.Core.Models;
using PelvaZo.Data.Extensions;
using PelvaZo.Data.Repositories;
using PelvaZo.Events;
using PelvaZo.Interfaces;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Interfaces;
using PelvaZo.ViewModels;
using Prism.Regions;
using Prism.Services.Dialogs;
using Xunit;
using static PelvaZo.Enums.Enums;
using static PelvaZo.Tests.TestEvents;

namespace PelvaZo.Tests
{
    public class VpnTests
    {
        [Fact]
        public void FreeStateSettingsAndBuyPageFollowTheBuyPathWhoseBuyNowOpensTheStoreCart()
        {
            // The card and the panel hold WPF points (map pins), so they do not load here: the card
            // opens the panel, whose selection region shows BuyVPNView without the VPN entitlement.
            using var test = new TestContainer();
            test.Container.EnsureDatabaseCreated();
            var settings = test.Resolve<VPNSettingsViewModel>();
            // A null region is enough for OnNavigatedTo on these pages.
            settings.OnNavigatedTo(new NavigationContext(null, "VPNSettingsView"));
            Assert.False(settings.HasVPN);

            var buy = test.Resolve<BuyVPNViewModel>();
            buy.OnNavigatedTo(new NavigationContext(null, "BuyVPNView"));
            // With HasVPN false, the buy page offers the free trial.
            Assert.True(buy.ShowStartFreeTrial);
            Assert.False(buy.PremiumPlusIneligible);
            buy.BuyNowCommand.Execute("BuyNow");

            // The same cart link as the cart service builds; only the encrypted token differs each time.
            var cart = new Uri(Events(test).Single(e => e.EventType == "Launch Cart").EventProperties.Url);
            var expected = new Uri(test.Resolve<ICartUrlService>().BuildBuyAppUrl("mb5-vpn"));
            var (query, expectedQuery) = (HttpUtility.ParseQueryString(cart.Query), HttpUtility.ParseQueryString(expected.Query));
            // Same address up to the path, the same query keys in the same order, and equal values
            // for every key but x-token.
            Assert.Equal(expected.GetLeftPart(UriPartial.Path), cart.GetLeftPart(UriPartial.Path));
            Assert.Equal(expectedQuery.AllKeys, query.AllKeys);
            Assert.All(expectedQuery.AllKeys.Where(k => k != "x-token"), k => Assert.Equal(expectedQuery[k], query[k]));
            // The campaign value is the product code passed to BuildBuyAppUrl.
            Assert.Equal("mb5-vpn", query["utm_campaign"]);
            Assert.Contains(Events(test), e => e.EventType == "Show BuyVpn");
        }

        [Fact]
        public void ServerSelectionListsTheLocationsAndChangesSingleAndMultiHopServers()
        {
            using var test = new TestContainer();
            var vpn = test.Resolve<IVPNService>();
            var selection = test.Resolve<VPNServerSelectionViewModel>();
            selection.OnNavigatedTo(new NavigationContext(null, "VPNServerSelectionView"));
            // The page holds the service's own list, not a copy, with us preselected.
            Assert.Same(vpn.Locations, selection.Locations);
            Assert.Equal("us", selection.Locations.Single(c => c.IsSelected).Id);

            // Single hop sets only the exit, so the entry comes back null, and the chosen city is
            // disabled afterwards.
            selection.NewExitServer = City(selection, "de-berlin");
            selection.ChangeCommand.Execute();
            vpn.GetSelectedRegion(out string exit, out string entry);
            Assert.Equal(("de-berlin", null), (exit, entry));
            Assert.False(City(selection, "de-berlin").IsEnabled);

            // Manual multi-hop: pick the entry, then the exit, from a new page of the panel.
            test.Resolve<VPNSettingsViewModel>().ConnectionModeIndex = (int)_VPNConnectionMode.VPNConnectionModeMultihopManual;
            selection = test.Resolve<VPNServerSelectionViewModel>();
            selection.OnNavigatedTo(new NavigationContext(null, "VPNServerSelectionView"));
            // Next stays disabled until an entry is chosen; it then moves to phase two with the
            // entry city disabled, and Change returns to phase one.
            Assert.False(selection.NextCommand.CanExecute());
            selection.NewEntryServer = City(selection, "jp-tokyo");
            selection.NextCommand.Execute();
            Assert.True(selection.IsPhaseTwo);
            Assert.False(City(selection, "jp-tokyo").IsEnabled);
            selection.NewExitServer = City(selection, "gb-london");
            selection.ChangeCommand.Execute();
            vpn.GetSelectedRegion(out exit, out entry);
            // GetSelectedRegion gives the exit first and the entry second.
            Assert.Equal(("gb-london", "jp-tokyo"), (exit, entry));
            Assert.False(selection.IsPhaseTwo);
        }

        [Fact]
        public void ConnectionRulesTakeAnApplicationAnAddressAndAPortInRequireAndBypassAndLoseOne()
        {
            // The application path is only stored as a rule target, so the file need not exist.
            string application = Path.Combine(Path.GetTempPath(), "browser.exe");
            var dialogs = new AnsweringDialogs { Answer = null };
            using var test = new TestContainer(r => r.RegisterInstance(typeof(IDialogService), dialogs));
            var vpn = test.Resolve<IVPNService>();
            // secondary collects every DisplaySecondaryModalEvent payload, which carries the
            // parameters each add-rule page is opened with.
            var secondary = Record<DisplaySecondaryModalEvent, ISecondaryModalEventPayload>(test);
            // Bypass rules are offered with the WireGuard driver only.
            test.Resolve<VPNSettingsViewModel>().TunnelDriverIndex = 1;
            var rules = test.Resolve<VPNConnectionRulesViewModel>();

            // Tab 0 adds to Require and tab 1 to Bypass, each adding an application, an address
            // and a port in that order.
            foreach (int tab in new[] { 0, 1 })
            {
                rules.OnNavigatedTo(new NavigationContext(null, "VPNConnectionRulesView", new NavigationParameters { { "SelectedTabIndex", tab } }));
                Assert.True(rules.IsBypassAvailable);
                foreach (Action<AddVPNConnectionRuleViewModel> add in new Action<AddVPNConnectionRuleViewModel>[]
                {
                    a =>
                    {
                        // The running applications come with their icons (WPF): the user's pick stands in.
                        SelectApplication(a, application);
                        a.SaveApplicationCommand.Execute();
                    },
                    a =>
                    {
                        a.AddIpAddressCommand.Execute();
                        a.Ip = tab == 0 ? "010.0.0.1" : "192.168.1.20";
                        Assert.True(a["Ip"] == null && a.SaveIPCommand.CanExecute());
                        a.SaveIPCommand.Execute();
                    },
                    a =>
                    {
                        a.AddPortCommand.Execute();
                        a.Port = tab == 0 ? "0443" : "53";
                        Assert.True(a["Port"] == null && a.SavePortCommand.CanExecute());
                        a.SavePortCommand.Execute();
                    }
                })
                {
                    // Cleared before each add so Assert.Single sees only the modal request made by
                    // this AddRuleCommand.
                    secondary.Clear();
                    rules.AddRuleCommand.Execute();
                    var page = test.Resolve<AddVPNConnectionRuleViewModel>();
                    page.OnNavigatedTo(new NavigationContext(null, "AddVPNConnectionRuleView", Assert.Single(secondary).NavigationParameters));
                    add(page);
                }
            }

            // The application chosen for Bypass was in Require: the user agreed to move it.
            Assert.Equal(new[] { "10.0.0.1", "443" }, rules.RequireRules.Select(r => r.Target));
            Assert.Equal(new[] { application, "192.168.1.20", "53" }, rules.BypassRules.Select(r => r.Target));
            // The service's counts agree with the page: the moved application leaves Require with
            // two rules and Bypass with three.
            Assert.Equal(2, vpn.GetRulesCount(_VPNConnectionRuleAction.Require));
            Assert.Equal(3, vpn.GetRulesCount(_VPNConnectionRuleAction.Bypass));
            // The move was asked through the dialogRuleConflict dialog.
            Assert.Contains("dialogRuleConflict", dialogs.Ids);

            // Removing the second Bypass rule, the address, takes it out of both the page and the
            // service.
            rules.DeleteCommand.Execute(rules.BypassRules[1]);
            Assert.Equal(new[] { application, "53" }, rules.BypassRules.Select(r => r.Target));
            Assert.DoesNotContain(vpn.ConnectionRules, r => r.Target == "192.168.1.20");
        }

        [Fact]
        public void AlternateDnsSavesAValidAddressAndKeepsSaveDisabledForAMalformedOne()
        {
            using var test = new TestContainer();
            var vpn = test.Resolve<IVPNService>();
            var secondary = Record<DisplaySecondaryModalEvent, ISecondaryModalEventPayload>(test);
            var settings = test.Resolve<VPNSettingsViewModel>();
            settings.OnNavigatedTo(new NavigationContext(null, "VPNSettingsView"));
            Assert.False(settings.IsClearVisible);

            // Empty input shows no error, each malformed one shows the IPv4 message, and Save
            // stays disabled for all five.
            foreach (string malformed in new[] { "", "8.8.8", "256.1.1.1", "8.8.8.8/24", "dns.example" })
            {
                var dns = OpenDns(settings, secondary);
                dns.Ip = malformed;
                Assert.Equal(malformed == "" ? null : "Enter a valid IPv4 address.", dns["Ip"]);
                Assert.False(dns.SaveCommand.CanExecute(), malformed);
            }

            var valid = OpenDns(settings, secondary);
            valid.Ip = "9.09.9.9";
            Assert.Null(valid["Ip"]);
            valid.SaveCommand.Execute();
            Assert.Equal("9.9.9.9", vpn.DNSServerOverride);
            Assert.Equal("9.9.9.9", settings.AlternateDnsStatus);
            Assert.True(settings.IsClearVisible);
            Assert.Equal("9.9.9.9", OpenDns(settings, secondary).Ip);

            // Opens the DNS dialog through the settings command, requires exactly one
            // AddAlternativeDNS modal request, and returns a new view model opened with that
            // request's parameters.
            AlternateDNSViewModel OpenDns(VPNSettingsViewModel page, List<ISecondaryModalEventPayload> opened)
            {
                opened.Clear();
                page.ConfigureAlternateDNSCommand.Execute();
                Assert.Equal(SecondaryModalType.AddAlternativeDNS, Assert.Single(opened).ModalType);
                var dns = test.Resolve<AlternateDNSViewModel>();
                dns.OnNavigatedTo(new NavigationContext(null, "AddAlternativeDNSView", opened[0].NavigationParameters));
                return dns;
            }
        }

        [Fact]
        public void VpnSettingsReadAndWriteThroughTheVpnService()
        {
            var dialogs = new AnsweringDialogs { Answer = null };
            using var test = new TestContainer(r => r.RegisterInstance(typeof(IDialogService), dialogs));
            var vpn = test.Resolve<IVPNService>();
            var settings = test.Resolve<VPNSettingsViewModel>();
            settings.OnNavigatedTo(new NavigationContext(null, "VPNSettingsView"));
            var changed = new List<string>();
            // Records every changed property name so the toggles' notifications can be checked.
            settings.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
            Assert.Equal(new[] { "WireGuard NT", "WireGuard" }, settings.AvailableTunnelDrivers);
            Assert.Equal("Not configured", settings.ConnectionRulesStatus);

            settings.IsKillSwitch = true;
            settings.IsAutoConnectUntrustedNetworks = true;
            settings.IsTrustLocalDevices = false;
            // Index 1 maps to automatic multi-hop in the service, and driver index 1 is kept by
            // the page.
            settings.ConnectionModeIndex = 1;
            settings.TunnelDriverIndex = 1;
            // A rule added straight to the service shows in the page's status as one item.
            vpn.AddConnectionRule(new ConnectionRule { Target = "80", RuleType = _VPNConnectionRuleType.Port });
            Assert.True(vpn.KillSwitchEnabled && vpn.AutoConnectInsecureNetworks && !vpn.AllowLocalTraffic);
            Assert.Equal(_VPNConnectionMode.VPNConnectionModeMultihopAutomatic, vpn.ConnectionMode);
            Assert.Equal(1, settings.TunnelDriverIndex);
            Assert.Equal("1 item added", settings.ConnectionRulesStatus);
            Assert.Contains(nameof(VPNSettingsViewModel.IsKillSwitch), changed);
            Assert.Contains(nameof(VPNSettingsViewModel.TunnelDriverIndex), changed);

            // Turning auto-connect off while the kill switch is on waits for the user's answer.
            vpn.AutoConnect = true;
            // With Cancel, neither change takes effect: AutoConnect stays on, and the driver stays
            // at index 1's type.
            dialogs.Answer = ButtonResult.Cancel;
            settings.IsAutoConnectOnLaunch = false;
            settings.TunnelDriverIndex = 0;
            Assert.True(vpn.AutoConnect);
            Assert.Equal(_VPNDriverType.VPND_Wireguard, vpn.VPNDriverType);

            dialogs.Answer = null;
            // Restore defaults with Answer null puts back each setting changed above and removes
            // the port rule.
            settings.RestoreDefaultSettingsCommand.Execute();
            Assert.False(vpn.KillSwitchEnabled || vpn.AutoConnect || vpn.AutoConnectInsecureNetworks);
            Assert.True(vpn.AllowLocalTraffic);
            Assert.Equal((_VPNConnectionMode.VPNConnectionModeDefault, _VPNDriverType.VPNDRIVERTYPE_WIREGUARD_NT), (vpn.ConnectionMode, vpn.VPNDriverType));
            Assert.Empty(vpn.ConnectionRules);

            // Refusing the kill switch keeps it off, and the toggle is told to show it off again.
            dialogs.Answer = ButtonResult.Cancel;
            changed.Clear();
            settings.IsKillSwitch = true;
            Assert.False(vpn.KillSwitchEnabled);
            Assert.Contains(nameof(VPNSettingsViewModel.IsKillSwitch), changed);
        }

        /// <summary>
        /// Looks a city up by id across every country; Single throws if the id is missing or
        /// appears twice.
        /// </summary>
        private static PelvaZo.Core.Models.VPN.CityModel City(VPNServerSelectionViewModel selection, string id) => selection.Locations.SelectMany(c => c.Cities).Single(c => c.Id == id);

        private static List<PelvaZo.Services.Metrics.AmplitudeEvent> Events(TestContainer test)
            => test.Resolve<IAmplitudeRepository>().GetAllPaged(100, _ => true).SelectMany(p => p.Result).ToList();

        /// <summary>
        /// The picked process has a name and path but no icon.
        /// </summary>
        private static void SelectApplication(AddVPNConnectionRuleViewModel page, string path)
            => page.SelectedProcess = new ProcessDetailsWithIcon { Name = "Browser", Path = path };
    }
}
