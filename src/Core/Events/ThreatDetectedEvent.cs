namespace PelvaZo.Core.Events
{
    /// <summary>Raised by the scan service for each threat a running scan finds.</summary>
    public class ThreatDetectedEvent
    {
        public string ThreatName { get; set; }
    }
}
