namespace PelvaZo.Services.Dto
{
    /// <summary>Counts of the current or last scan.</summary>
    public class ScanDetails
    {
        public uint NumThreatsDetected { get; set; }
        public int NumObjectsScanned { get; set; }
        public long ElapsedScanTimeMs { get; set; }
    }
}
