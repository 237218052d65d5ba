/*
 * Carries out an Iris call to action on the client. Execute checks the message and the CTA, then
 * switches on the CTA's action string. Depending on the action, it publishes a
 * MainWindowOpenRequested event to open a screen, opens a URL in the browser, starts a quick scan
 * or starts a premium trial. URL actions either build a cart link through the cart URL service or
 * append Iris tracking query parameters to the CTA's own URL, and then record an analytics event
 * built by CreateAmplitudeEventProperties. Unknown actions are only logged. The service has no
 * mutable state: every field is set once in the constructor.
 */
using PelvaZo.Core.Builders;
using PelvaZo.Core.Enums;
using PelvaZo.Core.Events;
using PelvaZo.Core.Extensions;
using PelvaZo.Core.Interfaces;
using PelvaZo.Enums;
using PelvaZo.Extensions;
using PelvaZo.Iris.Extensions;
using PelvaZo.Services;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Iris;
using PelvaZo.Services.Iris.Interfaces;
using PelvaZo.Services.Iris.Models.ControlStatementChain;
using PelvaZo.Services.Interfaces;
using Microsoft.Extensions.Logging;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Iris.Services
{
    /// <summary>
    /// Takes in a C.A.T and then executes functionality on the client based off parsing the command from the CTA model
    /// </summary>
    public class IrisCommandService : IIrisCommandService
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger<IrisCommandService> _logger;
        private readonly ILicenseService _licenseService;
        private readonly IMBAMService _solsalixService;
        private readonly IOSFacilities _osFacilities;
        private readonly IScanService _scanService;
        private readonly ICartUrlService _cartUrlService;
        private readonly IAmplitudeService _amplitudeService;

        /// <summary>
        /// These are the query parameter names appended to outbound links. The two machine id names
        /// are alternatives chosen per host by GetMachineIdParameterStyle, so a link gets exactly
        /// one of them.
        /// </summary>
        private const string IRIS_MSG_ID = "x-irismsgid";
        private const string EXPERIMENT_ID = "x-exp";
        private const string IRIS_AUDID = "x-irisaudid";
        private const string AFFILIATE_ID = "x-affiliate";
        private const string MACHINE_ID_ADDITIONAL = "ADDITIONAL_machineid";
        private const string MACHINE_ID_X = "x-machineid";
        private const string DAYS_SINCE_INSTALL = "days_since_install";

        /// <summary>
        /// Only the logger is derived here, from the factory. The other dependencies are stored as
        /// given.
        /// </summary>
        public IrisCommandService(IEventAggregator eventAggregator, ILoggerFactory loggerFactory, ILicenseService licenseService,
            IMBAMService solsalixService, IOSFacilities osFacilities, IScanService scanService, ICartUrlService cartUrlService, IAmplitudeService amplitudeService)
        {
            _eventAggregator = eventAggregator;
            _licenseService = licenseService;
            _solsalixService = solsalixService;
            _osFacilities = osFacilities;
            _scanService = scanService;
            _cartUrlService = cartUrlService;
            _amplitudeService = amplitudeService;
            _logger = loggerFactory.CreateLogger<IrisCommandService>();
        }

        /// <summary>
        /// A null message or a null CTA is logged and ignored, so no case below has to handle
        /// either. The action string is matched exactly and case-sensitively against the literals,
        /// and no case falls through to another.
        /// </summary>
        public void Execute(Message message, CallToAction callToAction)
        {
            if (message == null)
            {
                _logger.Error("Cannot execute CTA for null message");
                return;
            }

            if (callToAction == null)
            {
                _logger.Error("Cannot execute CTA for null callToAction");
                return;
            }

            var action = callToAction.Action;
            // ADD NEW ACTIONS TO THIS SWITCH
            switch (action)
            {
                case "cta-show-mb3-reports":
                {
                    var mainWindowOpenRequested = _eventAggregator.GetEvent<MainWindowOpenRequested>();
                    // The "tab" parameter picks which tab of the event log modal is shown, here
                    // History.
                    NavigationParameters navigationParameters = new NavigationParameters
                {
                    { "tab", DetectionHistoryTab.History }
                };
                    mainWindowOpenRequested.Publish(OpenReason.ExternalProductEvent, PrimaryModalType.EventLog, navigationParameters);
                    break;
                }
                case "cta-show-productcart":
                {
                    // The cart link comes from the cart URL service, built from a fixed key plus
                    // the message id, the experiment id and an audience id converted from Variant.
                    // The CTA's own Url is not used. Unlike the link actions, no affiliate,
                    // days-since-install or machine id parameters are added.
                    var buyAppUrl = _cartUrlService.BuildBuyAppUrl("renrobex-iris-cta-show-productcart",
                    new System.Collections.Generic.Dictionary<string, string>()
                    {
                    {IRIS_MSG_ID, message?.Id.ToString()},
                    {EXPERIMENT_ID, message?.Metadata?.ExperimentId},
                    {IRIS_AUDID, message.Variant.ConvertVariantToAudid()}
                    });
                    // new Uri throws if the built string is not an absolute URI. In that case the
                    // analytics event below is not recorded.
                    _osFacilities.OpenUrl(new Uri(buyAppUrl));

                    // The Url recorded here is the built cart link, not the CTA's Url.
                    _amplitudeService.AddEvent("Launch Cart", CreateAmplitudeEventProperties(message, callToAction, buyAppUrl));
                    break;
                }
                // This action is recognised but only logs an error. That keeps it out of the
                // default case's invalid-action message.
                case "cta-showtrialsummary":
                {
                    _logger.Error("Experiments haven't been created to point to a trial summary page yet. If it has, update this error line");
                    break;
                }
                // Like the case above, this only logs an error and performs nothing on the client.
                case "cta-showirispopupfromtray":
                {
                    _logger.Error("The Iris pop-up by DLL hasn't been built yet. If it has, update this error line");
                    break;
                }
                case "cta-start-scan-background":
                {
                    // Starts a quick scan without opening any window. cta-start-scan-open-ui does
                    // the same and also opens the scanner.
                    var parameters = _scanService.GetScanParameters(Draberia.Protection.Interop._ScanType.ScanType_Quick);
                    _scanService.StartScan(parameters);
                    break;
                }
                case "cta-show-settings-general":
                {
                    var mainWindowOpenRequested = _eventAggregator.GetEvent<MainWindowOpenRequested>();
                    // Uses the payload overload, so the open reason is UserAction rather than
                    // ExternalProductEvent. Navigation goes through the ShowSettingsPage key
                    // instead of a modal type.
                    mainWindowOpenRequested.Publish(new MainWindowNavigationPayload
                {
                    OpenReason = OpenReason.UserAction,
                    NavigationParameters = new NavigationParameters
                    {
                        { "ShowSettingsPage", SettingsPage.General }
                    }
                });
                    break;
                }
                case "cta-show-quarantine":
                {
                    var mainWindowOpenRequested = _eventAggregator.GetEvent<MainWindowOpenRequested>();
                    // Same event-log modal as cta-show-mb3-reports, opened on the QuarantinedItems
                    // tab instead.
                    NavigationParameters navigationParameters = new NavigationParameters
                {
                    { "tab", DetectionHistoryTab.QuarantinedItems }
                };
                    mainWindowOpenRequested.Publish(OpenReason.ExternalProductEvent, PrimaryModalType.EventLog, navigationParameters);
                    break;
                }
                case "cta-show-protection":
                {
                    var mainWindowOpenRequested = _eventAggregator.GetEvent<MainWindowOpenRequested>();

                    mainWindowOpenRequested.Publish(OpenReason.ExternalProductEvent, PrimaryModalType.RealTimeProtection);
                    break;
                }
                case "cta-show-activation":
                {
                    var mainWindowOpenRequested = _eventAggregator.GetEvent<MainWindowOpenRequested>();

                    // Activation opens as a secondary modal type, unlike the primary modals used
                    // by the other screen actions.
                    mainWindowOpenRequested.Publish(OpenReason.ExternalProductEvent, SecondaryModalType.ActivateSubscription);
                    break;
                }
                // cta-link-cart, cta-link-blog, cta-link-kba and cta-link share one flow. They
                // differ only in the event name: Launch Cart, Launch Blog, Launch KBA and Launch
                // Page.
                case "cta-link-cart":
                {
                    // An empty or null Url ends the case silently: nothing is opened, recorded or
                    // logged.
                    if (string.IsNullOrEmpty(callToAction.Url))
                    {
                        break;
                    }

                    // The browser receives the URL with Iris tracking parameters appended, while
                    // the analytics event below records the bare CTA Url.
                    _osFacilities.OpenUrl(new Uri(CreateIrisLinkWithParameters(callToAction.Url, message)));

                    _amplitudeService.AddEvent("Launch Cart", CreateAmplitudeEventProperties(message, callToAction, callToAction.Url));
                    break;
                }
                case "cta-link-blog":
                {
                    if (string.IsNullOrEmpty(callToAction.Url))
                    {
                        break;
                    }

                    _osFacilities.OpenUrl(new Uri(CreateIrisLinkWithParameters(callToAction.Url, message)));

                    _amplitudeService.AddEvent("Launch Blog", CreateAmplitudeEventProperties(message, callToAction, callToAction.Url));
                    break;
                }
                case "cta-link-kba":
                {
                    if (string.IsNullOrEmpty(callToAction.Url))
                    {
                        break;
                    }

                    _osFacilities.OpenUrl(new Uri(CreateIrisLinkWithParameters(callToAction.Url, message)));

                    _amplitudeService.AddEvent("Launch KBA", CreateAmplitudeEventProperties(message, callToAction, callToAction.Url));
                    break;
                }
                case "cta-show-vpn":
                {
                    _eventAggregator.GetEvent<MainWindowOpenRequested>()
                        .Publish(OpenReason.ExternalProductEvent, PrimaryModalType.VPNPanel);
                    break;
                }
                case "cta-start-trial":
                {
                    // Starts a premium trial through the license service. Nothing is published to
                    // the UI and no analytics event is recorded.
                    _licenseService.StartTrialV2(Draberia.Protection.Interop._LicenseModule.LicenseModule_Premium);
                    break;
                }
                case "cta-show-dashboard":
                {
                    var mainWindowOpenRequested = _eventAggregator.GetEvent<MainWindowOpenRequested>();

                    // The dashboard is reached through a ShowDashboard flag in the payload rather
                    // than a modal type.
                    mainWindowOpenRequested.Publish(new MainWindowNavigationPayload
                    {
                        OpenReason = OpenReason.ExternalProductEvent,
                        NavigationParameters = new NavigationParameters
                        {
                            {"ShowDashboard", true}
                        }
                    });

                    break;
                }
                case "cta-link":
                {
                    if (string.IsNullOrEmpty(callToAction.Url))
                    {
                        break;
                    }

                    _osFacilities.OpenUrl(new Uri(CreateIrisLinkWithParameters(callToAction.Url, message)));

                    _amplitudeService.AddEvent("Launch Page", CreateAmplitudeEventProperties(message, callToAction, callToAction.Url));
                    break;
                }
                case "cta-start-scan-open-ui":
                {
                    // The quick scan is started before the window is asked to open on the
                    // ScanStatus tab of the scanner.
                    var parameters = _scanService.GetScanParameters(Draberia.Protection.Interop._ScanType.ScanType_Quick);
                    _scanService.StartScan(parameters);

                    var mainWindowOpenRequested = _eventAggregator.GetEvent<MainWindowOpenRequested>();
                    NavigationParameters navigationParameters = new NavigationParameters
                {
                    {"tab", ScannerTab.ScanStatus}
                };
                    mainWindowOpenRequested.Publish(OpenReason.ExternalProductEvent, PrimaryModalType.Scanner, navigationParameters);
                    break;
                }
                case "cta-show-securityadvisor":
                {
                    _eventAggregator.GetEvent<MainWindowOpenRequested>()
                        .Publish(OpenReason.ExternalProductEvent, PrimaryModalType.SecurityAdvisor);
                    break;
                }
                case "cta-show-detection-history":
                {
                    var mainWindowOpenRequested = _eventAggregator.GetEvent<MainWindowOpenRequested>();
                    // GlobalStats is passed alongside the DetectionOverview tab. The other
                    // event-log actions pass only a tab.
                    NavigationParameters navigationParameters = new NavigationParameters
                {
                    { "tab", DetectionHistoryTab.DetectionOverview },
                    { "GlobalStats", true }
                };
                    mainWindowOpenRequested.Publish(OpenReason.ExternalProductEvent, PrimaryModalType.EventLog, navigationParameters);
                    break;
                }
                default:
                {
                    // Any unmatched action ends here, including a null one, since no case matches
                    // null. It is only logged, with the message id and CTA name.
                    _logger.Error($"Message with ID [{message.Id}] does not have a valid action [{action}] for [{callToAction.Name}]");
                    break;
                }
            }
        }

        /// <summary>
        /// Requires a non-null message and CTA, which Execute guarantees. Source is built as label
        /// ".cta" Position. The label is Title when present; otherwise it comes from TargetId:
        /// 500000 gives IrisNotification, 500011 or 500012 give IrisScanSummaryDrawer, and anything
        /// else gives an empty string. Example: with an empty Title, TargetId 500011 and Position
        /// 2, the result is "IrisScanSummaryDrawer.cta2". With TargetId 7 it is just ".cta2".
        /// </summary>
        private AmplitudeEventProperties CreateAmplitudeEventProperties(Message message, CallToAction callToAction, string url = "")
        {
            var source = string.Empty;
            switch (message.TargetId)
            {
                case 500000:
                {
                    source = "IrisNotification";
                    break;
                }
                case 500011:
                case 500012:
                {
                    source = "IrisScanSummaryDrawer";
                    break;
                }
            }
            var ampMessageSource = !string.IsNullOrEmpty(message.Title)
                ? message.Title
                : source;

            // Starts from the mapped properties, which are already "missing"-filled, and
            // overwrites only Source and Url.
            var eventProperties= message.ToAmplitudeEventProperties();
            eventProperties.Source = $"{ampMessageSource}.cta{callToAction.Position}";
            eventProperties.Url = url;
            return eventProperties;
        }

        /// <summary>
        /// Appends, in order, the message id, experiment id, audience id from Variant, affiliate
        /// id, days since install, and the machine id under a host-dependent parameter name. The
        /// finished URL is logged at information level and returned.
        /// </summary>
        private string CreateIrisLinkWithParameters(string baseUrl, Message message)
        {
            UrlBuilder urlBuilder = new UrlBuilder(baseUrl);
            urlBuilder.AddQueryParameter(IRIS_MSG_ID, message?.Id.ToString());
            urlBuilder.AddQueryParameter(EXPERIMENT_ID, message?.Metadata?.ExperimentId);
            urlBuilder.AddQueryParameter(IRIS_AUDID, message.Variant.ConvertVariantToAudid());
            urlBuilder.AddQueryParameter(AFFILIATE_ID, _solsalixService.AffiliateId);
            urlBuilder.AddQueryParameter(DAYS_SINCE_INSTALL, _osFacilities.GetDaysSinceInstall().ToString());

            urlBuilder.AddQueryParameter(GetMachineIdParameterStyle(baseUrl), _licenseService.MachineId);

            var externalIrisUrl = urlBuilder.Build();

            _logger.Info($"Created external Iris URL: {externalIrisUrl}");

            return externalIrisUrl;
        }

        /// <summary>
        /// Estore and Store handle api key inverse. The control message needs to carry this inverse behavior between urls
        /// </summary>
        /// <param name="baseUrl"></param>
        /// <returns></returns>
        private string GetMachineIdParameterStyle(string baseUrl)
        {
            // For Estore
            if (baseUrl.Contains("estore.shop.example"))
            {
                // This check must come first. "estore.shop.example" also contains
                // "store.shop.example", so if the checks were reversed, estore links would get
                // x-machineid. Both checks are case-sensitive substring tests over the whole URL,
                // path and query included.
                return MACHINE_ID_ADDITIONAL;
            }
            // For Store
            if (baseUrl.Contains("store.shop.example"))
            {
                // Reached only for store links that are not estore links. A URL matching neither
                // host falls through to the estore name below.
                return MACHINE_ID_X;
            }
            // Default to estore
            return MACHINE_ID_ADDITIONAL;
        }
    }
}
