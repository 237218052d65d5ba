/*
 * Chooses the localized title and description of a licence expiry notification. isFreeTab switches
 * each key between the Premium-features wording and the subscription wording.
 */
using PelvaZo.Services;

namespace PelvaZo.UICommon
{
    public static class UiUtils
    {
        /// <summary>
        /// The title of a paid licence notification. With the free tab the wording speaks of
        /// Premium features rather than of the subscription.
        /// </summary>
        public static string GetLicenseNotificationTitle(int daysLeft, bool isExpired, bool isFreeTab)
        {
            // Expiry wins over the day count, so daysLeft is not read once the licence has
            // expired.
            if (isExpired)
            {
                return TranslationService.GetValue(isFreeTab ? "PremiumFeaturesExpiredTitle" : "LicenseExpiredTitle");
            }

            // Zero or a negative count reads as today and 1 as one day; for 12 the format string
            // gets 12 in its placeholder.
            return daysLeft switch
            {
                <= 0 => TranslationService.GetValue(isFreeTab ? "PremiumFeaturesExpireTodayTitle" : "LicenseExpiresTodayTitle"),
                1 => TranslationService.GetValue(isFreeTab ? "PremiumFeaturesExpireInOneDayTitle" : "LicenseExpiresInOneDayTitle"),
                _ => string.Format(TranslationService.GetValue(isFreeTab ? "PremiumFeaturesExpireInDaysTitle" : "LicenseExpiresInDaysTitle"), daysLeft)
            };
        }

        /// <summary>
        /// Has no day count: it only tells expired from expiring.
        /// </summary>
        public static string GetLicenseNotificationDescription(bool isExpired, bool isFreeTab)
        {
            return isExpired
                ? TranslationService.GetValue(isFreeTab ? "PremiumFeaturesExpiredDescription" : "LicenseExpiredDescription")
                : TranslationService.GetValue(isFreeTab ? "PremiumFeaturesExpiringDescription" : "LicenseExpiringDescription");
        }
    }
}
