namespace PelvaZo.Services.Dto
{
    /// <summary>
    /// The short form of a history report: when it was detected and its threats.
    /// </summary>
    public class ReportSummary
    {
        public DateTime DetectionLocalDateTime { get; set; }
        public Threat[] Threats { get; set; }
    }
}
