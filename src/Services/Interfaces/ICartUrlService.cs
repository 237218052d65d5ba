namespace PelvaZo.Services.Interfaces
{
    public interface ICartUrlService
    {
        /// <summary>URL of the shop cart for the campaign, with the extra query parameters.</summary>
        string BuildBuyAppUrl(string campaign, Dictionary<string, string> queryParameters = null);
        string BuildUrlWithQueryParameters(string url);
    }
}
