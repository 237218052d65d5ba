/*
 * Turns events from the RTP, AE, ARW, MWAC and clean services into notifications handed to the
 * notifications manager. The constructor stores the services, attaches every handler, then runs
 * two one-time checks: one for components that are not running at startup and one for kernel
 * driver errors. Status-change handlers act only for licensed users. They send error statuses to
 * the support-tool notification and other non-running statuses to a protection-disabled
 * notification that is throttled under a lock. Exploit blocks are recorded in a shared detection
 * list, which also suppresses matching quarantine notifications, and quarantine notifications are
 * dropped while a clean is running.
 */
using PelvaZo.Services;
using PelvaZo.Services.Dto.Notifications;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Notifications;
using Draberia.Protection.Interop;

namespace PelvaZo.Models.NotificationModels;

public class ProtectionNotificationModel
{
    private readonly ILicenseService _licenseService;
    private readonly IPoliciesService _policiesService;
    private readonly IUpdateService _updateService;
    private readonly IRTPService _rtpService;
    private readonly IAEService _aeService;
    private readonly IARWService _arwService;
    private readonly IMWACService _mwacService;
    private readonly ICleanService _cleanService;
    private readonly IMBAMService _solsalixService;
    private readonly INotificationsManager _notificationsManager;

    /// <summary>
    /// Written only by OnCleanStateChanged. While it is true, OnQuarantineItemAdded drops every
    /// item, so items quarantined during a clean raise no notification of their own.
    /// </summary>
    private bool _isCleaning;
    /// <summary>
    /// Exploit blocks already notified, matched later by app name or file path. Only
    /// OnExploitBlocked adds or removes entries; OnQuarantineItemAdded only reads them and bumps
    /// their counters.
    /// </summary>
    private readonly List<Detection> _detections = new();

    /// <summary>
    /// Makes the compare-and-update of _protectionDisabledNotificationLastShown in
    /// DisplayProtectionDisabledNotification one step, so two status changes arriving together
    /// cannot both pass the one-minute check.
    /// </summary>
    private readonly object _protectionDisabledNotificationLock = new();
    /// <summary>
    /// Starting at MinValue puts the first call far outside the one-minute window, so the first
    /// protection-disabled notification is never throttled.
    /// </summary>
    private DateTime _protectionDisabledNotificationLastShown = DateTime.MinValue;

    /// <summary>
    /// Mutable fields let the handlers change TimesTriedToShow in place on an entry found in
    /// _detections, without replacing it in the list.
    /// </summary>
    public record Detection
    {
        public string AppName;
        public string FilePath;
        public int TimesTriedToShow;
    }

    public ProtectionNotificationModel(ILicenseService licenseService, IPoliciesService policiesService,
            IUpdateService updateService, IRTPService rtpService, IAEService aeService, IARWService arwService,
            IMWACService mwacService, ICleanService cleanService, IMBAMService solsalixService,
            INotificationsManager notificationsManager)
    {
        _licenseService = licenseService;
        _policiesService = policiesService;
        _updateService = updateService;
        _rtpService = rtpService;
        _aeService = aeService;
        _arwService = arwService;
        _mwacService = mwacService;
        _cleanService = cleanService;
        _solsalixService = solsalixService;
        _notificationsManager = notificationsManager;

        // Every handler is attached before the startup checks below run, so status events raised
        // from then on are already handled.
        _aeService.ExploitBlocked += OnExploitBlocked;
        _arwService.ThreatDetected += OnArwThreatQuarantined;
        _arwService.ThreatStoppedButNotQuarantined += OnArwThreatStopped;
        _cleanService.QuarantineItemAdded += OnQuarantineItemAdded;
        _mwacService.WebsiteBlocked += OnWebsiteBlocked;
        _mwacService.MwacActionPrompted += OnMWACActionPrompted;
        _rtpService.ThreatDetected += OnRTPThreatDetected;
        _rtpService.ActionPrompted += OnRTPActionPrompted;
        _rtpService.ScriptCLIDetected += OnRTPBlockedWithoutQuarantine;
        _cleanService.MassUnquarantineComplete += OnMassUnquarantineCompleted;
        _aeService.ProtectionStatusChanged += OnAEStatusChanged;
        _arwService.ProtectionStatusChanged += OnARWStatusChanged;
        _mwacService.ProtectionStatusChanged += OnMWACStatusChanged;
        _rtpService.ProtectionStatusChanged += OnRTPStatusChanged;
        _cleanService.CleanStateChanged += OnCleanStateChanged;

        HandleStartupNotifications();
        CheckControllerStatus();
    }

    /// <summary>
    /// Each of these Disabled properties is true for any state other than the component's On state,
    /// not only for an explicit off state.
    /// </summary>
    public bool MalwareProtectionDisabled => _rtpService.State != _RTPState.RTPStateOn;

    public bool RansomwareProtectionDisabled => _arwService.ProtectionState != _ArwState.ArwStateOn;

    public bool ExploitProtectionDisabled => _aeService.ProtectionState != _AeState.AeStateOn;

    public bool WebProtectionDisabled => _mwacService.ProtectionState != _MwacState.MwacStateOn;

    private void HandleStartupNotifications()
    {
        // A component counts as running only when its status is Started or Enabled; Starting,
        // Stopping, Disabled and the error statuses all count as not running.
        bool rtp = _rtpService.Status is _RTPStatus.RTPStatusStarted or _RTPStatus.RTPStatusEnabled;
        bool arw = _arwService.ProtectionStatus is _ArwStatus.ArwStatusStarted or _ArwStatus.ArwStatusEnabled;
        bool ae = _aeService.ProtectionStatus is _AeStatus.AeStatusStarted or _AeStatus.AeStatusEnabled;
        bool mwac = _mwacService.ProtectionStatus is _MwacStatus.MwacStatusStarted or _MwacStatus.MwacStatusEnabled;

        bool allRunning = rtp && arw && ae && mwac;

        // For a licensed user with at least one component not running, the notification is skipped
        // when the policy hides real-time notifications, a component update is in progress, or the
        // start is delayed.
        if (UiUtils.IsLicensedUser(_licenseService.LicenseStatePremium) && !allRunning)
        {
            if (!_policiesService.ShowRealTimeNotification
                || _updateService.IsComponentUpdateInProgress
                || _solsalixService.DelayedStart)
            {
                return;
            }
            DisplayProtectionDisabledNotification();
        }
    }

    private void OnExploitBlocked(ExploitBlockNotificationDetails details)
    {
        var id = "ExploitBlockedNotification";
        // An entry matches on either the app name or the blocked file, so the same app blocked
        // through a different file is still treated as a repeat.
        var existingDetection = _detections.FirstOrDefault(x => x.AppName == details.AppDisplayName || x.FilePath == details.BlockedFileName);
        if (existingDetection is not null)
        {
            // With the increment below, a repeat is suppressed until the entry is dropped. First
            // block: shown, count 1. Second: count becomes 2, suppressed. Third: count is 2, so
            // the entry is removed and the now-detached object goes to 3. Fourth: no match, so it
            // is shown again with count 1.
            if (existingDetection.TimesTriedToShow >= 2)
            {
                _detections.Remove(existingDetection);
            }

            existingDetection.TimesTriedToShow++;
            return;
        }

        _notificationsManager.Add(new ExploitBlockedNotification(id, details));
        var detection = new Detection
        {
            AppName = details.AppDisplayName,
            FilePath = details.BlockedFileName,
            TimesTriedToShow = 1
        };
        _detections.Add(detection);
    }

    private void OnArwThreatQuarantined(ARWThreatDetails details)
    {
        // ARW threats that were quarantined and ARW threats that were stopped share one id and
        // differ only in the boolean passed to ArwThreatNotification.
        var id = "ARWBlockedNotification";
        _notificationsManager.Add(new ArwThreatNotification(id, details, false));
    }

    private void OnArwThreatStopped(ARWThreatDetails details)
    {
        var id = "ARWBlockedNotification";
        _notificationsManager.Add(new ArwThreatNotification(id, details, true));
    }

    private void OnQuarantineItemAdded(QuarantineItemAddedDetails details)
    {
        var id = "RTPBlockedNotification";
        if (_isCleaning)
        {
            return;
        }

        // Compares the threat name against AppName and the object path against FilePath of exploit
        // detections. A match only bumps that counter, and this handler never adds an entry of its
        // own.
        var existingDetection = _detections.FirstOrDefault(x => x.AppName == details.ThreatName || x.FilePath == details.ObjectPath);
        if (existingDetection is not null)
        {
            existingDetection.TimesTriedToShow++;
            return;
        }

        _notificationsManager.Add(new QuarantineItemAddedNotification(id, details));
    }

    private void OnRTPBlockedWithoutQuarantine(RTPThreatDetails details)
    {
        // Shares the "RTPBlockedNotification" id with OnRTPThreatDetected and
        // OnQuarantineItemAdded; this handler passes false where OnRTPThreatDetected passes true.
        var id = "RTPBlockedNotification";
        _notificationsManager.Add(new RtpThreatNotification(id, details, false));
    }

    private void OnWebsiteBlocked(WebsiteBlockedNotificationDetails details)
    {
        _notificationsManager.Add(new WebsiteBlockedNotification("WebsiteBlockedNotification", details));
    }

    private void OnMWACActionPrompted(MwacActionPromptedDetails details)
    {
        var id = "GeneralBlockNotification";
        _notificationsManager.Add(new MwacActionPromptedNotification(id, details));
    }

    private void OnRTPThreatDetected(RTPThreatDetails details)
    {
        var id = "RTPBlockedNotification";
        _notificationsManager.Add(new RtpThreatNotification(id, details, true));
    }

    private void OnRTPActionPrompted(RTPActionPromptedDetails details)
    {
        var id = "GeneralBlockNotification";
        _notificationsManager.Add(new RtpActionPromptedNotification(id, details));
    }

    private void OnAEStatusChanged(_AeStatus status)
    {
        if (!UiUtils.IsLicensedUser(_licenseService.LicenseStatePremium))
        {
            return;
        }

        // Starting, Started, Enabled and Stopping raise nothing, and both error statuses raise the
        // support-tool notification. Any other status, such as a disabled one, falls through to
        // the throttled protection-disabled notification. OnARWStatusChanged and
        // OnRTPStatusChanged follow the same pattern.
        switch (status)
        {
            case _AeStatus.AeStatusStarting:
            case _AeStatus.AeStatusStarted:
            case _AeStatus.AeStatusEnabled:
            case _AeStatus.AeStatusStopping:
                return;
            case _AeStatus.AeStatusKernelDriverError:
            case _AeStatus.AeStatusGeneralError:
                DisplaySELTANIANotificationForRTPFailures(false);
                return;
        }

        DisplayProtectionDisabledNotification();
    }

    private void OnARWStatusChanged(_ArwStatus status)
    {
        if (!UiUtils.IsLicensedUser(_licenseService.LicenseStatePremium))
        {
            return;
        }

        switch (status)
        {
            case _ArwStatus.ArwStatusStarting:
            case _ArwStatus.ArwStatusStarted:
            case _ArwStatus.ArwStatusEnabled:
            case _ArwStatus.ArwStatusStopping:
                return;
            case _ArwStatus.ArwStatusKernelDriverError:
            case _ArwStatus.ArwStatusGeneralError:
                DisplaySELTANIANotificationForRTPFailures(false);
                return;
        }

        DisplayProtectionDisabledNotification();
    }

    private void OnMWACStatusChanged(_MwacStatus status)
    {
        if (!UiUtils.IsLicensedUser(_licenseService.LicenseStatePremium))
        {
            return;
        }

        // Unlike the other three status handlers, this one reacts only to Disabled and the two
        // error statuses, so transitional or other MWAC statuses raise nothing.
        switch (status)
        {
            case _MwacStatus.MwacStatusDisabled:
                DisplayProtectionDisabledNotification();
                break;
            case _MwacStatus.MwacStatusKernelDriverError:
            case _MwacStatus.MwacStatusGeneralError:
                DisplaySELTANIANotificationForRTPFailures(false);
                break;
        }
    }

    private void OnRTPStatusChanged(_RTPStatus status)
    {
        if (!UiUtils.IsLicensedUser(_licenseService.LicenseStatePremium))
        {
            return;
        }

        switch (status)
        {
            case _RTPStatus.RTPStatusStarting:
            case _RTPStatus.RTPStatusStarted:
            case _RTPStatus.RTPStatusEnabled:
            case _RTPStatus.RTPStatusStopping:
                return;
            case _RTPStatus.RTPStatusKernelDriverError:
            case _RTPStatus.RTPStatusGeneralError:
                DisplaySELTANIANotificationForRTPFailures(false);
                return;
        }

        DisplayProtectionDisabledNotification();
    }

    /// <summary>
    /// Runs once from the constructor. A failure counts only when the component's state is On while
    /// its status is KernelDriverError; GeneralError is not checked here. Unlike the status
    /// handlers, it passes true and skips the license check.
    /// </summary>
    private void CheckControllerStatus()
    {
        if (_solsalixService.DelayedStart)
        {
            return;
        }

        var rtpFailure = _rtpService.State == _RTPState.RTPStateOn
                            && _rtpService.Status == _RTPStatus.RTPStatusKernelDriverError;

        var aeFailure = _aeService.ProtectionState == _AeState.AeStateOn
                            && _aeService.ProtectionStatus == _AeStatus.AeStatusKernelDriverError;

        var arwFailure = _arwService.ProtectionState == _ArwState.ArwStateOn
                            && _arwService.ProtectionStatus == _ArwStatus.ArwStatusKernelDriverError;

        var mwacFailure = _mwacService.ProtectionState == _MwacState.MwacStateOn
                            && _mwacService.ProtectionStatus == _MwacStatus.MwacStatusKernelDriverError;

        if (rtpFailure || aeFailure || arwFailure || mwacFailure)
        {
            DisplaySELTANIANotificationForRTPFailures(true);
        }
    }

    private void DisplayProtectionDisabledNotification()
    {
        lock (_protectionDisabledNotificationLock)
        {
            // Throttles to one notification per minute across all four components. If one is shown
            // at time T, a call at T+45s is skipped and a call at T+61s passes. The timestamp is
            // updated only when a notification is actually added.
            if (DateTime.UtcNow - _protectionDisabledNotificationLastShown <= TimeSpan.FromMinutes(1)
                        || !_policiesService.ShowRealTimeNotification)
            {
                return;
            }

            var id = "ProtectionDisabledNotification";
            _notificationsManager.Add(new ProtectionDisabledNotification(id));
            _protectionDisabledNotificationLastShown = DateTime.UtcNow;
        }
    }

    private void DisplaySELTANIANotificationForRTPFailures(bool displayWhenUiVisible)
    {
        var id = "RTPFailureNotification";
        _notificationsManager.Add(new SupportToolNotification(id, displayWhenUiVisible));
    }

    private void OnCleanStateChanged(CleanStateChangeDetails details)
    {
        // Any clean state other than CleanStateCleaning clears the flag.
        _isCleaning = details.CleanState == _CleanState.CleanStateCleaning;
    }

    private void OnMassUnquarantineCompleted()
    {
        _notificationsManager.Add(new MassUnquarantineCompletedNotification("MassUnquarantineCompletedNotification"));
    }
}
