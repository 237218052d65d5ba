using System.ComponentModel.DataAnnotations.Schema;
using PelvaZo.Iris.Extensions;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Iris.Models.ControlStatementChain;
using PelvaZo.Automation;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Services.Dto.Notifications
{
    /// <summary>
    /// An in-app message shown as a tray notification. The message is not stored with the
    /// notification, so a notification loaded back from the database has none.
    /// </summary>
    public class IrisNotification : RawNotification
    {
        private IrisNotification()
        {
        }

        [AutomationNotificationTarget(NotificationAutomationTarget.Iris)]

        [AutomationNotificationSetupParameter("message", typeof(Message))]

        public IrisNotification(Message message) : base("IrisNotification", NotificationType.IrisMessage)
        {
            Message = message;
        }

        [NotMapped]
        public Message Message { get; set; }

        public override AmplitudeEventProperties ToNotificationTelemetryEventProperties()
        {
            return Message?.ToAmplitudeEventProperties() ?? base.ToNotificationTelemetryEventProperties();
        }
    }
}
