namespace PelvaZo.Services.Dto.Notifications
{
    public class SecurityAdvisorNotification : RawNotification
    {
        public SecurityAdvisorNotification(string rootTelemetry) : base(rootTelemetry, NotificationType.SecurityAdvisor)
        {
        }
    }
}
