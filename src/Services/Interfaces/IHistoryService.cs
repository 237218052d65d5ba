/*
 * Contract for the report history. Reports and the async summary stream list the reports,
 * GetReportDetailsAsync loads one report by its path and DeleteReport removes one. The three
 * events announce additions, updates and removals as they happen.
 */
using PelvaZo.Services.Dto;

namespace PelvaZo.Services.Interfaces
{
    public interface IHistoryService
    {
        event Action<HistoryReport<ReportSummary>> ReportAdded;
        event Action<HistoryReport<ReportSummary>> ReportUpdated;
        event Action<HistoryReport<ReportSummary>> ReportRemoved;
        IEnumerable<HistoryReport<ReportSummary>> Reports { get; }
        IAsyncEnumerable<HistoryReport<ReportSummary>> GetReportSummariesAsync();
        /// <summary>Null when the report cannot be read.</summary>
        Task<HistoryReport<ReportDetails>> GetReportDetailsAsync(string reportPath);
        void DeleteReport(string reportPath);
    }
}
