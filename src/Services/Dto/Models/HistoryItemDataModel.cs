/*
 * Holds one history row and keeps a link back to the report it came from, so rows taken from the
 * same report share one ParentReport object. The constructor only copies its arguments and stores
 * detectionLocation as Location.
 */
using PelvaZo.ViewModels;

namespace PelvaZo.Services.Dto.Models
{
    /// <summary>
    /// One detection row of the history list; a report yields one row per threat.
    /// </summary>
    public class HistoryItemDataModel
    {
        /// <summary>
        /// No argument is checked here; a null report or name is stored as given.
        /// </summary>
        public HistoryItemDataModel(HistoryReport<ReportSummary> report, int id, string detectionType, DateTime date, string name, string action, string detectionLocation)
        {
            ParentReport = report;
            Id = id;
            DetectionType = detectionType;
            Date = date;
            Name = name;
            Action = action;
            Location = detectionLocation;
        }

        public HistoryReport<ReportSummary> ParentReport { get; set; }
        public int Id { get; set; }
        public string DetectionType { get; set; }
        public DateTime Date { get; set; }
        public string Name { get; set; }
        public string Action { get; set; }
        public string Location { get; set; }
    }
}
