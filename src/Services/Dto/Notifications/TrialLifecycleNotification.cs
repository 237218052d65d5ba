using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Enums;

namespace PelvaZo.Services.Dto.Notifications
{
    public class TrialLifecycleNotification : RawNotification
    {
        public TrialLifecycleNotification(string rootTelemetry, LifecycleNotificationType lifecycleNotificationType) : base(rootTelemetry, NotificationType.LifecycleModule)
        {
            LifecycleNotificationType = lifecycleNotificationType;
        }

        public LifecycleNotificationType LifecycleNotificationType { get; set; }
        public string Variant { get; set; }
        public string ExperimentId { get; set; }

        public override AmplitudeEventProperties ToNotificationTelemetryEventProperties()
        {
            AmplitudeEventProperties properties = base.ToNotificationTelemetryEventProperties();
            properties.Variant = Variant;
            properties.ExperimentId = ExperimentId;
            return properties;
        }
    }
}
