/*
 * The threat name and object name that RtpThreatNotification copies.
 */
namespace PelvaZo.Services.Dto.Notifications
{
    public class RTPThreatDetails
    {
        public string ThreatName { get; set; }
        public string ObjectName { get; set; }
    }
}
