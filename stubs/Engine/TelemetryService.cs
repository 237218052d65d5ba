// Stands in for the protection engine's telemetry service (a plain stand-in whose setting is kept in the engine store).
using Microsoft.Extensions.Logging;
using PelvaZo.Services.Interfaces;

namespace PelvaZo.Engine
{
    public class TelemetryService : ITelemetryService
    {
        private readonly ILogger _logger;
        private readonly EngineStore _store;
        private readonly Kept _state;

        public TelemetryService(ILogger<TelemetryService> logger, EngineStore store)
        {
            _logger = logger;
            _store = store;
            _state = store.Load<Kept>(nameof(TelemetryService));
        }

        public event Action<bool> AllowDataCollectionChanged;

        public bool AllowDataCollection
        {
            get => _state.AllowDataCollection;
            set
            {
                if (_state.AllowDataCollection == value)
                {
                    return;
                }
                _state.AllowDataCollection = value;
                _store.Save(nameof(TelemetryService), _state);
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

        /// <summary>What the engine keeps, with the default of a fresh install.</summary>
        private class Kept
        {
            public bool AllowDataCollection = true;
        }
    }
}
