/*
 * Holds the data collection consent flag with its change event and sends single trace actions.
 */
namespace PelvaZo.Services.Interfaces
{
    public interface ITelemetryService
    {
        event Action<bool> AllowDataCollectionChanged;
        bool AllowDataCollection { get; set; }
        void SendTraceAction(string source, string operation, string objValues, string correlationId, string category);
    }
}
