using Draberia.Protection.Interop;

namespace PelvaZo.Services.Interfaces
{
    public interface IDetectionReportSaver
    {
        /// <summary>Asks where to save the report; the default file name comes from its type and date.</summary>
        FileDialogResult ShowSaveDialog(_CCHistoryLogType reportType, DateTime date);
    }
}
