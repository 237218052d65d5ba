using PelvaZo.ViewModels;
using Prism.Mvvm;

namespace PelvaZo.Services.Dto.Models
{
    /// <summary>
    /// Base of the scan results page: the quarantined and ignored counts of the last scan.
    /// </summary>
    public abstract class ScanResultInfoModel : BindableBase
    {
        protected int _totalDetections;
        private string _detectionsQuarantined = "0";
        private string _detectionsIgnored = "0";

        public string DetectionsQuarantined
        {
            get => _detectionsQuarantined;
            set => SetProperty(ref _detectionsQuarantined, value);
        }

        public string DetectionsIgnored
        {
            get => _detectionsIgnored;
            set => SetProperty(ref _detectionsIgnored, value);
        }

        /// <summary>
        /// Takes the counts from the report; a missing report or report content leaves them as
        /// they are.
        /// </summary>
        protected void UpdateUI(HistoryReport<ReportDetails> lastReport)
        {
            ReportDetails details = lastReport?.ReportContent;
            if (details == null)
            {
                return;
            }

            _totalDetections = details.Detections;
            DetectionsQuarantined = details.ObjectsQuarantined.ToString();
            DetectionsIgnored = details.DetectionsIgnored.ToString();
        }
    }
}
