// Stands in for the protection engine's history service: the scan reports (a plain stand-in that keeps them in the engine store).
using System.IO;
using PelvaZo.Data;
using PelvaZo.Services;
using PelvaZo.Services.Dto;
using PelvaZo.Services.Interfaces;

namespace PelvaZo.Engine
{
    public class HistoryService : IHistoryService
    {
        /// <summary>The action of a detection that nothing was done with yet.</summary>
        internal const string NoAction = "none";

        private readonly object _lock = new();
        private readonly EngineStore _store;
        // Paths are Windows paths: callers may pass them in another case (ScanResultsViewModel upper-cases them).
        private readonly Dictionary<string, HistoryReport<ReportDetails>> _reports;

        public HistoryService(EngineStore store)
        {
            _store = store;
            _reports = store.Load<List<HistoryReport<ReportDetails>>>(nameof(HistoryService)).ToDictionary(r => r.FilePath, StringComparer.OrdinalIgnoreCase);
        }

        public event Action<HistoryReport<ReportSummary>> ReportAdded;
        public event Action<HistoryReport<ReportSummary>> ReportUpdated;
        public event Action<HistoryReport<ReportSummary>> ReportRemoved;

        /// <summary>Newest first.</summary>
        public IEnumerable<HistoryReport<ReportSummary>> Reports
        {
            get
            {
                lock (_lock)
                {
                    return _reports.Values.OrderByDescending(r => r.ReportContent.DetectionDateTime).Select(Summary).ToList();
                }
            }
        }

        public IAsyncEnumerable<HistoryReport<ReportSummary>> GetReportSummariesAsync() => Reports.ToAsyncEnumerable();

        public Task<HistoryReport<ReportDetails>> GetReportDetailsAsync(string reportPath) => Task.FromResult(Find(reportPath));

        public void DeleteReport(string reportPath)
        {
            HistoryReport<ReportDetails> report;
            lock (_lock)
            {
                if (reportPath == null || !_reports.Remove(reportPath, out report))
                {
                    return;
                }

                Save();
            }

            ReportRemoved?.Invoke(Summary(report));
        }

        /// <summary>Where the report with this id is filed: "Reports" beside the database.</summary>
        internal static string ReportPath(string id) => Path.Combine(Path.GetDirectoryName(AppDbContext.GetDatabasePath()), "Reports", id + ".json");

        internal HistoryReport<ReportDetails> Find(string reportPath)
        {
            lock (_lock)
            {
                return reportPath != null && _reports.TryGetValue(reportPath, out var report) ? report : null;
            }
        }

        internal void Add(HistoryReport<ReportDetails> report)
        {
            lock (_lock)
            {
                _reports[report.FilePath] = report;
                Save();
            }

            ReportAdded?.Invoke(Summary(report));
        }

        /// <summary>Saves and announces a change the clean service made to a report's detections.</summary>
        internal void Update(HistoryReport<ReportDetails> report)
        {
            lock (_lock)
            {
                Save();
            }

            ReportUpdated?.Invoke(Summary(report));
        }

        // Called under the lock.
        private void Save() => _store.Save(nameof(HistoryService), _reports.Values.ToList());

        private static HistoryReport<ReportSummary> Summary(HistoryReport<ReportDetails> report) => new()
        {
            FilePath = report.FilePath,
            Type = report.Type,
            ReportContent = new ReportSummary
            {
                DetectionLocalDateTime = report.ReportContent.DetectionLocalDateTime,
                Threats = report.ReportContent.Threats
            }
        };
    }
}
