// Stands in for the protection engine's telemetry service (a plain in-memory stand-in).
using Microsoft.Extensions.Logging;
using PelvaZo.Services.Interfaces;

namespace PelvaZo.Engine
{
    public class TelemetryService : ITelemetryService
    {
        private readonly ILogger _logger;
        private bool _allowDataCollection = true;

        public TelemetryService(ILogger<TelemetryService> logger)
        {
            _logger = logger;
        }

        public event Action<bool> AllowDataCollectionChanged;

        public bool AllowDataCollection
        {
            get => _allowDataCollection;
            set
            {
                if (_allowDataCollection == value)
                {
                    return;
                }
                _allowDataCollection = value;
                AllowDataCollectionChanged?.Invoke(value);
            }
        }

        /// <summary>The stand-in sends no trace anywhere: an allowed trace goes to the log only.</summary>
        public void SendTraceAction(string source, string operation, string objValues, string correlationId, string category)
        {
            if (AllowDataCollection)
            {
                _logger.LogInformation("Trace [{Category}] {Operation} {Values} source={Source} correlation={CorrelationId}",
                    category, operation, objValues, source, correlationId);
            }
        }
    }
}
