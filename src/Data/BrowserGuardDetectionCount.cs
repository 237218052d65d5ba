namespace PelvaZo.Data
{
    /// <summary>
    /// Browser Guard block counts by kind; one row per update, summed over a period when read.
    /// </summary>
    public class BrowserGuardDetectionCount
    {
        public int Id { get; set; }
        public DateTime TimeStamp { get; set; } = DateTime.UtcNow;
        public int AdsTrackers { get; set; }
        public int Malware { get; set; }
        public int Scams { get; set; }
        public int UserBlocks { get; set; }
    }
}
