// Stands in for the protection engine's configuration: where the servers behind the engine are.
// The URL comes from a setting that points at this machine; with nothing listening there, calls
// fail the way the program already handles.
namespace PelvaZo.Engine
{
    public static class EngineSettings
    {
        public const string ServerUrlVariable = "PELVAZO_SERVER_URL";
        private const string DefaultServerUrl = "http://localhost:5080/";

        public static Uri ServerUrl(string path)
        {
            string baseUrl = Environment.GetEnvironmentVariable(ServerUrlVariable);
            baseUrl = string.IsNullOrWhiteSpace(baseUrl) ? DefaultServerUrl : baseUrl.TrimEnd('/') + "/";
            return new Uri(new Uri(baseUrl), path.TrimStart('/'));
        }
    }
}
