using Serilog.Events;

namespace PelvaZo.Logging
{
    /// <summary>A Serilog event flattened for the log service; property values are rendered as text.</summary>
    public class LogEventDetails
    {
        public LogEventLevel Level { get; set; }
        public string Message { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        public Dictionary<string, string> Properties { get; set; }
    }
}
