using PelvaZo.Automation;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Services.Dto.Notifications
{
    public class RebootNotification : RawNotification
    {
        /// <summary>
        /// isCritical marks the prompt asked for on the command line (criticalprompt) rather than
        /// one raised by a pending delete-on-reboot.
        /// </summary>
        [AutomationNotificationTarget(NotificationAutomationTarget.Reboot)]
        [AutomationNotificationSetupParameter("rootTelemetry", "RebootRequiredNotification")]
        [AutomationNotificationSetupParameter("isCritical", false)]
        public RebootNotification(string rootTelemetry, bool isCritical = false) : base(rootTelemetry, NotificationType.Reboot)
        {
            IsCritical = isCritical;
        }

        public bool IsCritical { get; set; }
    }
}
