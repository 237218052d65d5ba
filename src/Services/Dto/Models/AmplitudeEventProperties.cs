/*
 * All fifteen properties are strings, including counts such as ThreatsFound, so numbers must be
 * turned into text before they are set. Notifications build one of these in
 * ToNotificationTelemetryEventProperties, and subclasses such as LicenseExpiredNotification then
 * fill in extra fields like Variant and ExperimentId.
 */
namespace PelvaZo.Services.Dto.Models
{
    /// <summary>
    /// The event properties sent with an analytics event; unset properties stay null.
    /// </summary>
    public class AmplitudeEventProperties
    {
        public string Source { get; set; }
        public string Content { get; set; }
        public string Type { get; set; }
        public string Category { get; set; }
        public string Campaign { get; set; }
        public string Audience { get; set; }
        public string Variant { get; set; }
        public string ExperimentId { get; set; }
        public string Url { get; set; }
        public string Reason { get; set; }
        public string CtaName { get; set; }
        public string ScanTrigger { get; set; }
        public string ScanType { get; set; }
        public string ThreatsFound { get; set; }
        public string ThreatsQuarantined { get; set; }
    }
}
