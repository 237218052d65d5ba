/*
 * Decides once per local day whether the trial expiration dialog is due, from the licence state
 * and the trial expiration date. The day it was last shown is kept only in memory.
 */
using Draberia.Protection.Interop;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>
    /// The trial expiration dialog is due once a day (local time) while the premium trial ends
    /// within a week, and once it has ended.
    /// </summary>
    public class TrialService : ITrialService
    {
        private static readonly TimeSpan WarningPeriod = TimeSpan.FromDays(7);
        private readonly ILicenseService _licenseService;
        private readonly IDateTimeService _dateTimeService;
        private DateTime? _lastShownDay;

        public TrialService(ILicenseService licenseService, IDateTimeService dateTimeService)
        {
            _licenseService = licenseService;
            _dateTimeService = dateTimeService;
        }

        public bool ShowTrialExpirationModal()
        {
            DateTime utcNow = _dateTimeService.UtcNow;
            DateTime today = utcNow.ToLocalTime().Date;
            // The local date is compared, so after a dialog at 23:30 a call at 00:10 local time on
            // the next day shows it again.
            if (_lastShownDay == today || !IsModalDue(_licenseService.LicenseStatePremium, _licenseService.PremiumTrialExpirationDate, utcNow))
            {
                return false;
            }

            _lastShownDay = today;
            return true;
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||. With a trial ending in 3 days, 3 ≤ 7 is true. A date
        /// already passed gives a negative span, which is also true. A null date makes the
        /// difference null, so the comparison is false.
        /// </summary>
        public static bool IsModalDue(_LicenseStateEnum licenseState, DateTime? trialExpirationUtc, DateTime utcNow) =>
            licenseState == _LicenseStateEnum.TrialExpired
            || licenseState == _LicenseStateEnum.LicenseStatePremiumTrial && trialExpirationUtc - utcNow <= WarningPeriod;
    }
}
