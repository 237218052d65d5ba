namespace PelvaZo.Services.Dto.Models
{
    /// <summary>One licensed module (premium or privacy) of the licence.</summary>
    public class LicenseModuleInfo
    {
        public LicenseModuleProperties Properties { get; set; }
    }

    public class LicenseModuleProperties
    {
        /// <summary>The module's licence state as the licence server names it, e.g. "PremiumTrial".</summary>
        public string LicenseState { get; set; }
        public string TrialType { get; set; }
        public int EntitlementVolumePurchased { get; set; }
        public int EntitlementVolumeUsed { get; set; }
    }
}
