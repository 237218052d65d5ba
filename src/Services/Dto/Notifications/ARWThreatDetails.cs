/*
 * Threat name, object name and detection ID, which the ArwThreatNotification constructor copies
 * onto itself.
 */
namespace PelvaZo.Services.Dto.Notifications
{
    public class ARWThreatDetails
    {
        public string ThreatName { get; set; }
        public string ObjectName { get; set; }
        public string DetectionId { get; set; }
    }
}
