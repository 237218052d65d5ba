/*
 * Records a trial lifecycle message. The notification type is always LifecycleModule, and
 * LifecycleNotificationType tells which message it is.
 */
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Enums;
using PelvaZo.Automation;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Services.Dto.Notifications
{
    public class TrialLifecycleNotification : RawNotification
    {
        [AutomationNotificationTarget(NotificationAutomationTarget.TrialLifecycle)]
        [AutomationNotificationSetupParameter("rootTelemetry", "day2TrialLifecycleMessage")]
        [AutomationNotificationSetupParameter("lifecycleNotificationType", LifecycleNotificationType.Day2)]
        public TrialLifecycleNotification(string rootTelemetry, LifecycleNotificationType lifecycleNotificationType) : base(rootTelemetry, NotificationType.LifecycleModule)
        {
            LifecycleNotificationType = lifecycleNotificationType;
        }

        public LifecycleNotificationType LifecycleNotificationType { get; set; }
        /// <summary>
        /// Variant and ExperimentId are not set by the constructor. They stay null unless assigned
        /// afterwards, and the telemetry properties then carry those nulls.
        /// </summary>
        public string Variant { get; set; }
        public string ExperimentId { get; set; }

        /// <summary>
        /// Extends the base properties rather than replacing them. For example, with rootTelemetry
        /// "day2TrialLifecycleMessage" and Variant "B", the result has Content
        /// "day2TrialLifecycleMessage", Variant "B" and whatever ExperimentId holds.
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
