using PelvaZo.Services.Dto.Models;

namespace PelvaZo.Services.Metrics
{
    /// <summary>
    /// One analytics event as queued and sent; a new event gets a fresh ID and the current UTC
    /// time, which the batch upload uses to drop stale events.
    /// </summary>
    public class AmplitudeEvent
    {
        public Guid ID { get; set; } = Guid.NewGuid();
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
        public string EventType { get; set; }
        public string Platform { get; set; }
        public string AppVersion { get; set; }
        public string DeviceId { get; set; }
        public string OSVersion { get; set; }
        public string Language { get; set; }
        public AmplitudeEventProperties EventProperties { get; set; }
        public AmplitudeUserProperties UserProperties { get; set; }
    }
}
