/*
 * Turns scan lifecycle events into user-facing outcomes: a scan-complete notification, a request
 * to open the main window after a failed scan, or a settings change when the license is no longer
 * a licensed one. A scan start resets the per-scan flags, subscribes to scan state and threat
 * events, and records whether the scan will auto-clean. Threat events build up two facts: whether
 * anything was found, and whether every finding was PUP or PUM. Without auto-clean the
 * notification is queued as soon as the scan ends; with auto-clean it waits for a matching clean
 * state change.
 */
namespace PelvaZo.Models.NotificationModels
{
    using System;
    using Draberia.Protection.Interop;
    using PelvaZo.Core.Enums;
    using PelvaZo.Core.Events;
    using PelvaZo.Core.Interfaces;
    using PelvaZo.Enums;
    using PelvaZo.Extensions;
    using PelvaZo.Services;
    using PelvaZo.Services.Dto;
    using PelvaZo.Services.Dto.Notifications;
    using PelvaZo.Services.Interfaces;
    using PelvaZo.Services.Notifications;
    using Microsoft.Extensions.Logging;
    using Prism.Events;
    using Prism.Regions;

    /// <summary>
    /// Provide scan notification logic.
    /// </summary>
    public class ScanNotificationModel 
    {
        private readonly IPoliciesService _policiesService;
        private readonly IScanService _scanService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMBSettings _mbSettings;
        /// <summary>
        /// Set by any threat event during the current scan, passed to the notification, and cleared
        /// only by ResetValues.
        /// </summary>
        private bool _hasDetections;
        /// <summary>
        /// Starts true at each scan and becomes false at the first threat whose name starts with
        /// neither PUP nor PUM. It also stays true when nothing is detected, so read it together
        /// with _hasDetections.
        /// </summary>
        private bool _pupOrPumOnly;
        /// <summary>
        /// Read from the scan service at scan start; it decides whether the notification is shown
        /// when the scan ends or is left to the clean state handler.
        /// </summary>
        private bool _autoClean;
        /// <summary>
        /// Kept current by the MainWindowOpened and MainWindowClosed events; a failed scan opens
        /// the window only when this is false.
        /// </summary>
        private bool _isMainWindowOpen;
        /// <summary>
        /// Stops the threat handler from being removed twice, since OnThreatDetectedEvent can drop
        /// it early and it is dropped again when the scan ends.
        /// </summary>
        private bool _subscribedToThreatDetected;
        private readonly INotificationsManager _notificationsManager;
        private readonly string _rootTelemetry = "ScanCompleteNotification";

        /// <summary>
        /// Initializes a new instance of the ScanNotificationModel class.
        /// </summary>
        /// <param name="cleanService">Service to monitor the state of Cleaner.</param>
        /// <param name="licenseService">Service to monitor the state of the user license.</param>
        /// <param name="policiesService">Service to handle Draberia policies.</param>
        /// <param name="scanService">Service to handle scanning actions.</param>
        /// <param name="eventAggregator">Provides access to the event aggregator.</param>
        /// <param name="mbSettings">MB Settings service.</param>
        /// <param name="notificationsManager">Service to manage notifications.</param>
        public ScanNotificationModel(
            ICleanService cleanService,
            ILicenseService licenseService,
            IPoliciesService policiesService,
            IScanService scanService,
            IEventAggregator eventAggregator,
            IMBSettings mbSettings,
            INotificationsManager notificationsManager)
        {
            _policiesService = policiesService;
            _scanService = scanService;
            _eventAggregator = eventAggregator;
            _mbSettings = mbSettings;
            _notificationsManager = notificationsManager;

            // The clean and license services are used only for these lifetime subscriptions and
            // are not stored. The scan state and threat handlers, by contrast, are attached per
            // scan in SubscribeToEvents.
            cleanService.CleanStateChanged += OnCleanStateChanged;
            licenseService.LicenseStatePremiumChanged += OnLicenseStatePremiumChanged;
            _scanService.ScanStartedEvent += OnScanStartedEvent;
            _eventAggregator.GetEvent<MainWindowOpened>().Subscribe(() => _isMainWindowOpen = true);
            _eventAggregator.GetEvent<MainWindowClosed>().Subscribe(() => _isMainWindowOpen = false);

            ResetValues();
        }

        private void OnScanStartedEvent()
        {
            // Resetting first keeps the previous scan's flags, including _autoClean, out of this
            // one; _autoClean is then read fresh after subscribing.
            ResetValues();
            SubscribeToEvents();
            _autoClean = _scanService.AutoClean();
        }

        private void SubscribeToEvents()
        {
            _scanService.ScanStateChanged += OnScanStateChanged;
            SubscribeToThreatDetectedEvent();
        }

        private void UnSubscribeFromEvents()
        {
            _scanService.ScanStateChanged -= OnScanStateChanged;
            UnSubscribeFromThreatDetectedEvent();
        }

        private void SubscribeToThreatDetectedEvent()
        {
            _scanService.ThreatDetectedEvent += OnThreatDetectedEvent;
            _subscribedToThreatDetected = true;
        }

        private void UnSubscribeFromThreatDetectedEvent()
        {
            if (_subscribedToThreatDetected)
            {
                _scanService.ThreatDetectedEvent -= OnThreatDetectedEvent;
                _subscribedToThreatDetected = false;
            }
        }

        private void OnThreatDetectedEvent(ThreatDetectedEvent threat)
        {
            _hasDetections = true;

            // Once a threat outside PUP and PUM is seen, the flag cannot turn true again in this
            // scan and _hasDetections is already set. Later threat events would change nothing, so
            // the handler is detached early.
            if(_pupOrPumOnly && !threat.ThreatName.StartsWith("PUP") && !threat.ThreatName.StartsWith("PUM"))
            {
                _pupOrPumOnly = false;
                UnSubscribeFromThreatDetectedEvent();
            }
        }

        private void OnScanStateChanged(ScanState scanState)
        {
            switch (scanState)
            {
                case ScanState.Complete:
                case ScanState.Stopped:
                {
                    // With auto-clean on, the notification is left to OnCleanStateChanged, so it
                    // appears after cleaning rather than at the end of the scan.
                    if (!_autoClean) {
                        DisplayScanCompleteNotification();
                    }

                    break;
                }
                case ScanState.Failed:
                {
                    // if the UI was not alive the exception was not shown, show it now
                    if (!_isMainWindowOpen)
                    {
                        HandleScanningError();
                    }

                    break;
                }
            }

            // clear event subscriptions when we are finished
            if (scanState >= ScanState.Complete && scanState <= ScanState.Failed)
            {
                // The range test relies on the declared numeric order of ScanState. Every value
                // from Complete to Failed inclusive ends the per-scan subscriptions, and the next
                // scan start creates them again.
                UnSubscribeFromEvents();
            }
        }
        
        private void HandleScanningError()
        {
            ShowUIAndNavigateToScanner();
        }

        private void DisplayScanCompleteNotification()
        {
            // The flags are captured into the notification at this moment. With auto-clean, that
            // happens after cleaning finishes, when the whole scan's detections are known.
            var notification = new ScanNotification(_rootTelemetry, _hasDetections, _autoClean, _pupOrPumOnly);
            _notificationsManager.Add(notification);
        }

        private void ShowUIAndNavigateToScanner()
        {
            // Published with the ErrorOnScan reason and the Scanner modal so the opened window
            // shows the scanner; the third argument is null.
            _eventAggregator.GetEvent<MainWindowOpenRequested>().Publish(OpenReason.ErrorOnScan, Enums.PrimaryModalType.Scanner, null);
        }

        private void OnLicenseStatePremiumChanged(_LicenseStateEnum licenseState)
        {
            // When the new license state is not a licensed one, the
            // ScheduledScansCompleteWithoutThreats scan setting is turned off; licensed states
            // leave it unchanged.
            if (!UiUtils.IsLicensedUser(licenseState))
            {
                _mbSettings.AddOrUpdate<ScanSettings>(settings => settings.ScheduledScansCompleteWithoutThreats = false);
            }
        }

        private void OnCleanStateChanged(CleanStateChangeDetails cleanStateDetails)
        {
            // Only the listed client types combined with the four cleaned or interrupted clean
            // states can produce a notification, and only for auto-clean scans. Every other
            // combination is ignored, and an interrupted clean still notifies.
            switch (cleanStateDetails.ClientType)
            {
                case _ClientType.ClientTypePro:
                case _ClientType.ClientTypePremium:
                case _ClientType.ClientTypeReports:
                case _ClientType.ClientTypeCli:
                case _ClientType.ClientTypeCentrallyManaged:
                {
                    switch (cleanStateDetails.CleanState)
                    {
                        case _CleanState.CleanStateCleaned:
                        case _CleanState.CleanStateCleanedWithRebootRequired:
                        case _CleanState.CleanStateCleanedButQuarantineFailed:
                        case _CleanState.CleanStateCleanInterrupted:
                        {
                            if (_autoClean)
                            {
                                DisplayScanCompleteNotification();
                            }
                        } break;
                    }
                }   break;
            }
        }

        private void ResetValues()
        {
            // Per-scan defaults: PUP/PUM-only starts true until another threat disproves it, while
            // detections and auto-clean start false.
            _pupOrPumOnly = true;
            _hasDetections = false;
            _autoClean = false;
        }
    }
}
