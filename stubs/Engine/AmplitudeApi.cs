// Stands in for the analytics server client behind the protection engine (a plain stand-in over HTTP).
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using PelvaZo.Services.Interfaces;
using PelvaZo.Services.Metrics;

namespace PelvaZo.Engine
{
    /// <summary>
    /// Posts event batches as JSON to the analytics server. A batch that is not accepted, or not
    /// delivered, returns false so that AmplitudeService keeps it for the next run.
    /// </summary>
    public class AmplitudeApi : IAmplitudeApi
    {
        private static readonly HttpClient HttpClient = new() { Timeout = TimeSpan.FromSeconds(30) };

        private readonly ILogger<AmplitudeApi> _logger;
        private Uri _endpoint;

        public AmplitudeApi(ILogger<AmplitudeApi> logger)
        {
            _logger = logger;
        }

        public void Configure()
        {
            _endpoint = EngineSettings.ServerUrl("analytics");
        }

        public async Task<bool> SendEventBatchAsync(IEnumerable<AmplitudeEvent> events)
        {
            try
            {
                using var response = await HttpClient.PostAsJsonAsync(_endpoint, new { events });
                if (!response.IsSuccessStatusCode)
                {
                    _logger.Warning($"Analytics server refused the batch: {(int)response.StatusCode}");
                }
                return response.IsSuccessStatusCode;
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                _logger.Warning(e, "Sending the analytics batch failed");
                return false;
            }
        }
    }
}
