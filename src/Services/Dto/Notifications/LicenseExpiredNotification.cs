/*
 * Builds a licence reminder notification. showUserDirect picks one of two notification types and
 * is also kept as IsTrial, and TimeRemaining is stored as given. The constructor does not set
 * Variant or ExperimentId; the creator assigns them afterwards. The telemetry override then copies
 * both onto the properties the base class builds, so both are null in telemetry if never assigned.
 */
using PelvaZo.Services.Dto.Models;
using PelvaZo.Automation;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Services.Dto.Notifications
{
    public class LicenseExpiredNotification : RawNotification
    {
        /// <summary>
        /// Private, so ordinary callers must use the public constructor and give the time
        /// remaining.
        /// </summary>
        private LicenseExpiredNotification()
        {
        }

        /// <summary>
        /// Trial reminders are the ones shown to the user directly (showUserDirect); paid-licence
        /// reminders are not. A negative timeRemaining means the licence has already expired.
        /// </summary>
        [AutomationNotificationTarget(NotificationAutomationTarget.LicenseExpired)]
        [AutomationNotificationSetupParameter("rootTelemetry", "LicenseNotification")]
        [AutomationNotificationSetupParameter("timeRemaining", typeof(TimeSpan))]
        [AutomationNotificationSetupParameter("showUserDirect", false)]
        public LicenseExpiredNotification(string rootTelemetry, TimeSpan timeRemaining, bool showUserDirect)
            : base(rootTelemetry, showUserDirect ? NotificationType.LicenseTrialNotificationExperiment : NotificationType.LicenseNotification_Experiment)
        {
            // Example: timeRemaining of minus two days with showUserDirect false gives a
            // LicenseNotification_Experiment notification for a paid licence that expired two days
            // ago, with IsTrial false.
            TimeRemaining = timeRemaining;
            IsTrial = showUserDirect;
        }

        public TimeSpan TimeRemaining { get; set; }
        public bool IsTrial { get; set; }
        public string Variant { get; set; }
        public string ExperimentId { get; set; }

        /// <summary>
        /// The base builds the common fields first, and this override only adds the two experiment
        /// fields. The base's result is written to without a null check, so the base must always
        /// return an object.
        /// </summary>
        public override AmplitudeEventProperties ToNotificationTelemetryEventProperties()
        {
            AmplitudeEventProperties properties = base.ToNotificationTelemetryEventProperties();
            properties.Variant = Variant;
            properties.ExperimentId = ExperimentId;
            return properties;
        }
    }
}
