// Stands in for the protection engine's log service (a plain in-memory stand-in).
using PelvaZo.Services.Interfaces;

namespace PelvaZo.Engine
{
    /// <summary>Keeps the last log events the UI handed on, as the engine's log would.</summary>
    public class LogService : ILogService
    {
        private const int MaxEntries = 500;
        private readonly Queue<LogEventDetails> _entries = new Queue<LogEventDetails>();

        public void LogToController(LogEventDetails logEventDetails)
        {
            lock (_entries)
            {
                _entries.Enqueue(logEventDetails);
                if (_entries.Count > MaxEntries)
                {
                    _entries.Dequeue();
                }
            }
        }
    }
}
