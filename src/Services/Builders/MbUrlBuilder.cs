using PelvaZo.Core.Builders;

namespace PelvaZo.Services.Builders
{
    /// <summary>
    /// A <see cref="UrlBuilder"/> for product links: adds the product code, affiliate ID and
    /// encrypted installation token under the product's query parameter names.
    /// </summary>
    public class MbUrlBuilder : UrlBuilder
    {
        private const string PRODUCT_CODE = "x-prodcode";
        private const string AFFILIATE_ID = "x-affiliate";
        private const string INSTALLATION_TOKEN = "x-token";

        public MbUrlBuilder(string baseUrl) : base(baseUrl)
        {
        }

        public void AddProductCode(string productCode) => AddQueryParameter(PRODUCT_CODE, productCode);

        public void AddAffiliateID(string affiliateId) => AddQueryParameter(AFFILIATE_ID, affiliateId);

        public void AddEncryptedInstallationToken(string encryptedInstallationToken) => AddQueryParameter(INSTALLATION_TOKEN, encryptedInstallationToken);
    }
}
