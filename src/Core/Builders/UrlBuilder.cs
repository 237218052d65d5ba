namespace PelvaZo.Core.Builders
{
    /// <summary>
    /// Builds a URL from a base URL and query parameters. Names and values are escaped, parameters
    /// keep the order they were added in, and any fragment of the base URL stays at the end.
    /// </summary>
    public class UrlBuilder
    {
        private readonly string _baseUrl;
        private readonly List<KeyValuePair<string, string>> _parameters = new();

        public UrlBuilder(string baseUrl)
        {
            _baseUrl = baseUrl ?? string.Empty;
        }

        /// <summary>
        /// A parameter with no name or with a null or empty value is left out.
        /// </summary>
        public void AddQueryParameter(string name, string value)
        {
            if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(value))
            {
                _parameters.Add(new KeyValuePair<string, string>(name, value));
            }
        }

        public string Build()
        {
            if (_parameters.Count == 0)
            {
                return _baseUrl;
            }

            int fragmentStart = _baseUrl.IndexOf('#');
            string url = fragmentStart < 0 ? _baseUrl : _baseUrl.Substring(0, fragmentStart);
            string fragment = fragmentStart < 0 ? string.Empty : _baseUrl.Substring(fragmentStart);
            string query = string.Join("&", _parameters.Select(p => $"{Uri.EscapeDataString(p.Key)}={Uri.EscapeDataString(p.Value)}"));
            string separator = !url.Contains('?') ? "?" : url.EndsWith("?") || url.EndsWith("&") ? string.Empty : "&";
            return url + separator + query + fragment;
        }
    }
}
