using PelvaZo.Services.Metrics;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>Client of the analytics server.</summary>
    public interface IAmplitudeApi
    {
        void Configure();
        /// <summary>True when the server accepted the whole batch.</summary>
        Task<bool> SendEventBatchAsync(IEnumerable<AmplitudeEvent> events);
    }
}
