/*
 * Describes the user on each AmplitudeEvent, as its UserProperties; the advisor score and status
 * travel as text, and the two notification settings as flags.
 */
namespace PelvaZo.Services.Metrics
{
    public class AmplitudeUserProperties
    {
        public string DeviceName { get; set; }
        public string InstallationToken { get; set; }
        public string AffiliateId { get; set; }
        public string LicenseStatePremium { get; set; }
        public string LicenseStatePrivacy { get; set; }
        public string AntiVirus { get; set; }
        public bool SettingsNotificationAdvisorEnabled { get; set; }
        public bool SettingsNotificationPromotionalMessagesEnabled { get; set; }
        public string AdvisorScore { get; set; }
        public string AdvisorStatus { get; set; }
    }
}
