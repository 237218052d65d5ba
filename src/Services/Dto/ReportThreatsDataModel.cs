/*
 * Holds four display strings for one scan report row. Each is set once by the constructor and can
 * be changed later through its setter.
 */
namespace PelvaZo.Services.Dto
{
    /// <summary>
    /// One threat row of a scan report.
    /// </summary>
    public class ReportThreatsDataModel
    {
        /// <summary>
        /// All values, the quarantine result included, are kept as given, without parsing or null
        /// checks.
        /// </summary>
        public ReportThreatsDataModel(string threatName, string itemType, string objectPath, string quarantineResult)
        {
            ThreatName = threatName;
            ItemType = itemType;
            ObjectPath = objectPath;
            QuarantineResult = quarantineResult;
        }

        public string ThreatName { get; set; }
        public string ItemType { get; set; }
        public string ObjectPath { get; set; }
        public string QuarantineResult { get; set; }
    }
}
