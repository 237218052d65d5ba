using static PelvaZo.Enums.Enums;

namespace PelvaZo.Automation
{
    /// <summary>Marks the notification constructor the TriggerNotification automation command uses for these targets.</summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    public class AutomationNotificationTargetAttribute : Attribute
    {
        public AutomationNotificationTargetAttribute(params NotificationAutomationTarget[] targets)
        {
            Targets = targets ?? Array.Empty<NotificationAutomationTarget>();
        }

        public NotificationAutomationTarget[] Targets { get; }
    }
}
