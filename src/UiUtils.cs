using System.Windows;
using Draberia.Protection.Interop;
using PelvaZo.Services;
using PelvaZo.Services.Interfaces;
using static PelvaZo.Enums.Enums;

namespace PelvaZo
{
    public static class UiUtils
    {
        /// <summary>Formats a duration as hours:minutes:seconds, e.g. 3723000 gives "01:02:03".</summary>
        public static string FromMillisecondsToHMSFormatStr(double milliseconds)
        {
            var time = TimeSpan.FromMilliseconds(Math.Max(0, milliseconds));
            return $"{(int)time.TotalHours:00}:{time.Minutes:00}:{time.Seconds:00}";
        }

        /// <summary>The plan shown in the header: Free, Premium Trial or Premium, plus VPN when it is licensed.</summary>
        public static string GetEntitlementString(ILicenseService licenseService)
        {
            _LicenseStateEnum premiumState = licenseService.LicenseStatePremium;
            if (!IsLicensedUser(premiumState))
            {
                return TranslationService.GetValue(licenseService.HasVPNFeatures ? "VPN" : "Free");
            }

            var premium = TranslationService.GetValue(premiumState == _LicenseStateEnum.LicenseStatePremiumTrial ? "PremiumTrial" : "Premium");
            return licenseService.HasVPNFeatures ? $"{premium} + {TranslationService.GetValue("VPN")}" : premium;
        }

        /// <summary>
        /// Score bands of the protection gauge (0 to 100). Without a licence everything from
        /// LockedStartValue up is drawn locked.
        /// </summary>
        public static ProtectionScoreRanges GetProtectionScoreRanges(bool isLicensed)
        {
            return new ProtectionScoreRanges
            {
                MediumStartValue = 70,
                MediumEndValue = 80,
                StrongEndValue = 100,
                LockedStartValue = isLicensed ? 100 : 30
            };
        }

        public static RtpStatus GetRtpUiStatus(ILicenseService licenseService, IRTPService rtpService, IARWService arwService,
            IMWACService mwacService, IAEService aeService)
        {
            if (!IsLicensedUser(licenseService.LicenseStatePremium))
            {
                return RtpStatus.Unlicensed;
            }

            var enabledLayers = new[]
            {
                rtpService.IsProtectionEnabled, arwService.IsProtectionEnabled, mwacService.IsProtectionEnabled, aeService.IsProtectionEnabled
            }.Count(enabled => enabled);
            return enabledLayers switch
            {
                4 => RtpStatus.AllOn,
                0 => RtpStatus.AllOff,
                _ => RtpStatus.SomeOff
            };
        }

        /// <summary>Places a map pin on an equirectangular world map of the given size.</summary>
        public static Point GetVPNMapPinLocation(double latitude, double longitude, double mapWidth, double mapHeight)
        {
            var x = (Math.Clamp(longitude, -180, 180) + 180) / 360 * mapWidth;
            var y = (90 - Math.Clamp(latitude, -90, 90)) / 180 * mapHeight;
            return new Point(x, y);
        }

        /// <summary>True for states with premium features: an active trial, a licence or its grace period.</summary>
        public static bool IsLicensedUser(_LicenseStateEnum licenseState)
        {
            return licenseState is _LicenseStateEnum.LicenseStatePremiumTrial
                or _LicenseStateEnum.LicenseStatePremium
                or _LicenseStateEnum.LicenseStatePremiumExpiredWithin15Days;
        }

        /// <summary>True when a finished scan left threats that were not cleaned automatically.</summary>
        public static bool ShowScanThreatView(IScanService scanService)
        {
            ScanState scanState = scanService.GetScanState();
            return scanState is ScanState.Finished or ScanState.FinishWanted
                && scanService.GetScanDetails().NumThreatsDetected > 0
                && !scanService.AutoClean();
        }

        /// <summary>Text for a running scan phase: the "ScanPhase{name}" string, else the generic in-progress text.</summary>
        public static string ToLocalizedScanPhaseString(_ScanPhase scanPhase)
        {
            return TranslationService.GetValue($"ScanPhase{scanPhase}") ?? TranslationService.GetValue("ScanInProgressDots");
        }
    }

    public class ProtectionScoreRanges
    {
        public double MediumStartValue { get; set; }
        public double MediumEndValue { get; set; }
        public double StrongEndValue { get; set; }
        public double LockedStartValue { get; set; }
    }
}
