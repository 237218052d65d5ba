// Stands in for the e-mail collection server client behind the protection engine (a plain stand-in over HTTP).
using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using PelvaZo.Services.Interfaces;

namespace PelvaZo.Engine
{
    /// <summary>
    /// Posts the address to the e-mail server under the collection path. Sending is best effort:
    /// the callers await it without a catch, so a failure is logged and not thrown.
    /// </summary>
    public class EmailCollectorService : IEmailCollectorService
    {
        private static readonly HttpClient HttpClient = new() { Timeout = TimeSpan.FromSeconds(15) };

        private readonly ILogger<EmailCollectorService> _logger;

        public EmailCollectorService(ILogger<EmailCollectorService> logger)
        {
            _logger = logger;
        }

        public async Task SendCollectedEmailAsync(string email, string path)
        {
            try
            {
                using var response = await HttpClient.PostAsJsonAsync(EngineSettings.ServerUrl($"email/{path}"), new { email });
                response.EnsureSuccessStatusCode();
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                _logger.Warning(e, $"Sending the collected e-mail address ({path}) failed");
            }
        }
    }
}
