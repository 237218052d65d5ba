using Draberia.Protection.Interop;

namespace PelvaZo.Services
{
    /// <summary>
    /// A detection or scan report file of the history and its content, read as a summary or in
    /// full.
    /// </summary>
    public class HistoryReport<T> where T : class
    {
        public string FilePath { get; set; }
        public _CCHistoryLogType Type { get; set; }
        public T ReportContent { get; set; }
    }
}
