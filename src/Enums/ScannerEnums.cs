namespace PelvaZo.Enums
{
    public static class ScannerEnums
    {
        public enum ScannerPage
        {
            Select,
            Progress,
            Results,
            ScanResults,
            Threats,
            ThreatsGrid,
            Scheduler,
            Reports
        }
    }
}
