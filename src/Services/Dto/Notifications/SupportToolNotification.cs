/*
 * Builds a SupportTool notification. Its setup telemetry name is RTPFailureNotification, and it
 * holds a single display flag.
 */
using PelvaZo.Automation;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Services.Dto.Notifications
{
    public class SupportToolNotification : RawNotification
    {
        [AutomationNotificationTarget(NotificationAutomationTarget.SupportTool)]
        [AutomationNotificationSetupParameter("rootTelemetry", "RTPFailureNotification")]
        [AutomationNotificationSetupParameter("displayWhenUiVisible", true)]
        public SupportToolNotification(string rootTelemetry, bool displayWhenUiVisible) : base(rootTelemetry, NotificationType.SupportTool)
        {
            // The C# parameter has no default, so callers must pass the flag; only the setup
            // attribute supplies true.
            DisplayWhenUiVisible = displayWhenUiVisible;
        }

        public bool DisplayWhenUiVisible { get; set; }
    }
}
