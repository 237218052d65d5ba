// Stands in for the protection engine's type-library enum _LicenseStateEnum (COM interop, Draberia.Protection.Interop).
// Numbered as BuyVPNViewModel casts them: 1 free, 1-3 never paid (free, trial, trial expired), 4 premium, 5 premium expired; 0 = unknown.
namespace Draberia.Protection.Interop
{
    public enum _LicenseStateEnum
    {
        LicenseStateFree = 1,
        LICENSE_STATE_FREE = 1,
        NotLicensed = 1,
        LicenseStatePremiumTrial = 2,
        LICENSE_STATE_PREMIUM_TRIAL = 2,
        LICENSESTATE_TRIAL = 2,
        Trial = 2,
        TrialValid = 2,
        TrialExpired = 3,
        kLicenseStatePremiumExpired = 3,
        LicenseStatePremium = 4,
        LICENSE_STATE_PREMIUM = 4,
        LICENSESTATE_LICENSED = 4,
        LicenseStatePremiumValid = 4,
        SubscriptionValid = 4,
        SolsalixLicStateActive = 4,
        LicenseStateExpired = 5,
        LICENSE_STATE_EXPIRED = 5,
        Expired = 5,
        LicenseStatePremiumExpired = 5,
        SubscriptionExpired = 5,
        LICENSE_STATE_PREMIUM_FREE_RIDE = 6,
        LicenseStatePremiumExpiredWithin15Days = 6,
        Transitioning = 6,
        SolsalixLicStateActiveExpired = 6
    }
}
