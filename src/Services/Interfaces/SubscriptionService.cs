using Draberia.Protection.Interop;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>
    /// The subscription expiration dialog is due once a day (local time): in the last 30 days of a
    /// subscription that does not renew itself, in the first 15 days after it expired, and while
    /// the licence is in its grace period (free ride).
    /// </summary>
    public class SubscriptionService : ISubscriptionService
    {
        private static readonly TimeSpan WarningPeriod = TimeSpan.FromDays(30);
        private static readonly TimeSpan ExpiredPeriod = TimeSpan.FromDays(15);
        private readonly ILicenseService _licenseService;
        private readonly IDateTimeService _dateTimeService;
        private DateTime? _lastShownDay;

        public SubscriptionService(ILicenseService licenseService, IDateTimeService dateTimeService)
        {
            _licenseService = licenseService;
            _dateTimeService = dateTimeService;
        }

        public bool ShowSubscriptionExpirationModal()
        {
            DateTime utcNow = _dateTimeService.UtcNow;
            DateTime today = utcNow.ToLocalTime().Date;
            if (_lastShownDay == today
                || !IsModalDue(_licenseService.LicenseStatePremium, _licenseService.PremiumExpirationDate, _licenseService.EntitlementAutoRenew, utcNow))
            {
                return false;
            }

            _lastShownDay = today;
            return true;
        }

        public static bool IsModalDue(_LicenseStateEnum licenseState, DateTime? expirationUtc, bool autoRenew, DateTime utcNow) => licenseState switch
        {
            _LicenseStateEnum.LicenseStatePremium => !autoRenew && expirationUtc - utcNow <= WarningPeriod,
            _LicenseStateEnum.LicenseStateExpired => expirationUtc == null || utcNow - expirationUtc <= ExpiredPeriod,
            _LicenseStateEnum.LICENSE_STATE_PREMIUM_FREE_RIDE => true,
            _ => false
        };
    }
}
