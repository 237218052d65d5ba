using Draberia.Protection.Interop;
using PelvaZo.ViewModels;

namespace PelvaZo.Services.Dto
{
    /// <summary>
    /// One row of the scan report list, read from a history report summary.
    /// </summary>
    public class ScanReportDataModel
    {
        public ScanReportDataModel(HistoryReport<ReportSummary> reportEntry)
        {
            ReportPath = reportEntry.FilePath;
            ScanType = reportEntry.Type;
            Date = reportEntry.ReportContent.DetectionLocalDateTime;
        }

        public string ReportPath { get; set; }
        public _CCHistoryLogType ScanType { get; set; }
        public DateTime Date { get; set; }
    }
}
