using Draberia.Protection.Interop;
using PelvaZo.Services;

namespace PelvaZo.Extensions
{
    public static class LicenseStateExtensions
    {
        /// <summary>
        /// The licence state as a Teams subscription shows it: Teams, Teams trial, expired or free.
        /// </summary>
        public static string ToTeamsDisplayLicenseString(this _LicenseStateEnum licenseState)
        {
            return TranslationService.GetValue(licenseState switch
            {
                _LicenseStateEnum.LicenseStatePremium or _LicenseStateEnum.LicenseStatePremiumExpiredWithin15Days => "Teams",
                _LicenseStateEnum.LicenseStatePremiumTrial => "TeamsTrial",
                _LicenseStateEnum.LicenseStatePremiumExpired or _LicenseStateEnum.TrialExpired => "Expired",
                _ => "Free"
            });
        }
    }
}
