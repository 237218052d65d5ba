/*
 * Scanner pages. ScanResults and ThreatsGrid are aliases holding the same values as Results (2)
 * and Threats (3).
 */
namespace PelvaZo.Enums
{
    public static class ScannerEnums
    {
        public enum ScannerPage
        {
            Select,
            Progress,
            Results,
            Threats,
            Scheduler,
            Reports,
            ScanResults = Results,
            ThreatsGrid = Threats
        }
    }
}
