/*
 * Details of one item added to quarantine: its quarantine ID, threat name, clean time, object type
 * and path.
 */
using Draberia.Protection.Interop;

namespace PelvaZo
{
    public class QuarantineItemAddedDetails
    {
        public string QuarantineItemId { get; set; }
        public string ThreatName { get; set; }
        public DateTime CleanTime { get; set; }
        public _ScanObjectType ObjectType { get; set; }
        public string ObjectPath { get; set; }
    }
}
