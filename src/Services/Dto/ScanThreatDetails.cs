using Draberia.Protection.Interop;

namespace PelvaZo.Services.Dto
{
    /// <summary>One threat found by the current or last scan.</summary>
    public class ScanThreatDetails
    {
        public string ThreatName { get; set; }
        public _ScanObjectType ObjectType { get; set; }
        public string ObjectName { get; set; }
        public string TraceId { get; set; }
    }
}
