namespace PelvaZo.Services.Interfaces
{
    /// <summary>Passes the UI's log events on to the engine service's log.</summary>
    public interface ILogService
    {
        void LogToController(LogEventDetails logEventDetails);
    }
}
