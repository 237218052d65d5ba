using PelvaZo.Core.Builders;
using PelvaZo.Services.Interfaces;

namespace PelvaZo.ViewModels
{
    public static class UrlUtils
    {
        private const string MyAccountUrl = "https://account.vendor.example/";
        private const string ThreatsBlogUrl = "https://www.vendor.example/blog/threats/";

        /// <summary>
        /// The account page for this device, in the display language.
        /// </summary>
        public static string GetMyAccountLink(ILicenseService licenseService, IPoliciesService policiesService)
        {
            var builder = new UrlBuilder(MyAccountUrl);
            builder.AddQueryParameter("x-machineid", Convert.ToString(licenseService?.MachineId));
            builder.AddQueryParameter("x-lang", Convert.ToString(policiesService?.DisplayLanguage));
            return builder.Build();
        }

        /// <summary>
        /// The blog page of a threat's family, the part of its name before the first dot: for
        /// example Trojan.Agent leads to .../threats/trojan.
        /// </summary>
        public static string GetThreatsBlogLink(string threatName)
        {
            string family = (threatName ?? string.Empty).Split('.')[0].Trim().ToLowerInvariant();
            return string.IsNullOrEmpty(family) ? ThreatsBlogUrl : ThreatsBlogUrl + Uri.EscapeDataString(family);
        }
    }
}
