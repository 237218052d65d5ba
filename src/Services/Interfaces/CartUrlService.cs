/*
 * Builds store links. Both methods start from CreateBuilder, which adds the product code and a
 * freshly fetched encrypted installation token. BuildBuyAppUrl then adds the campaign and any
 * extra parameters.
 */
using PelvaZo.Services.Builders;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>
    /// Store links carrying the installation's product code and encrypted installation token; the
    /// store address comes from PELVAZO_STORE_URL or its default.
    /// </summary>
    public class CartUrlService : ICartUrlService
    {
        public const string StoreUrlVariable = "PELVAZO_STORE_URL";
        public const string CampaignParameter = "utm_campaign";
        private const string DefaultStoreUrl = "https://store.shop.example/cart";

        private readonly IMBAMService _mbamService;
        private readonly IEncryptionService _encryptionService;

        public CartUrlService(IMBAMService mbamService, IEncryptionService encryptionService)
        {
            _mbamService = mbamService;
            _encryptionService = encryptionService;
        }

        /// <summary>
        /// The parameters go in a set order: product code, installation token, campaign, then each
        /// extra pair in enumeration order.
        /// </summary>
        public string BuildBuyAppUrl(string campaign, Dictionary<string, string> queryParameters = null)
        {
            // The store address is read again on each call, so a change to the variable applies to
            // the next link.
            MbUrlBuilder builder = CreateBuilder(EnvironmentService.Read(StoreUrlVariable, DefaultStoreUrl));
            builder.AddQueryParameter(CampaignParameter, campaign);
            // A null dictionary is treated as empty, so passing nothing adds only the campaign.
            foreach (var parameter in queryParameters ?? new Dictionary<string, string>())
            {
                builder.AddQueryParameter(parameter.Key, parameter.Value);
            }

            return builder.Build();
        }

        /// <summary>
        /// Adds only the product code and token, never a campaign, and takes the address as given
        /// instead of reading the store variable.
        /// </summary>
        public string BuildUrlWithQueryParameters(string url) => CreateBuilder(url).Build();

        /// <summary>
        /// Asks for a new token on each call and never caches it.
        /// </summary>
        private MbUrlBuilder CreateBuilder(string url)
        {
            var builder = new MbUrlBuilder(url);
            builder.AddProductCode(_mbamService.ProductCode);
            builder.AddEncryptedInstallationToken(_encryptionService.GetEncryptedInstallationToken());
            return builder;
        }
    }
}
