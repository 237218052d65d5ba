using Draberia.Protection.Interop;
using PelvaZo.Core;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>
    /// Asks through the file dialog where a report goes, offering a text file named after the
    /// report, e.g. "PelvaZo Scan Report 2026-12-13 143005.txt"; the caller writes the text.
    /// </summary>
    public class DetectionReportSaver : IDetectionReportSaver
    {
        private const string TextFilter = "Text files (*.txt)|*.txt";
        private readonly IFileDialogService _fileDialogService;

        public DetectionReportSaver(IFileDialogService fileDialogService)
        {
            _fileDialogService = fileDialogService;
        }

        public FileDialogResult ShowSaveDialog(_CCHistoryLogType reportType, DateTime date)
        {
            var localDate = date.Kind == DateTimeKind.Utc ? date.ToLocalTime() : date;
            string kind = reportType == _CCHistoryLogType.Scan ? "Scan" : "Protection";
            return _fileDialogService.SaveFileDialog($"{CommonStrings.ProgramName} {kind} Report {localDate:yyyy-MM-dd HHmmss}.txt", TextFilter);
        }
    }
}
