/*
 * Contract for the licence: premium and privacy module states, trial availability, expiration
 * dates, entitlement terms and account owner data, each with a change event that carries its new
 * value. Activation, trial start and one-time code requests return nothing. Their outcome arrives
 * through NewActivationResponse, StartTrialResponse or MBCodeGenerationResponse, so a caller
 * subscribes to the matching event before making the request.
 */
using Draberia.Protection.Interop;
using PelvaZo.Services.Dto.Models;

namespace PelvaZo.Services.Interfaces
{
    public interface ILicenseService
    {
        event Action<_LicenseStateEnum> LicenseStatePremiumChanged;
        event Action<_LicenseStateEnum> LicenseStatePrivacyChanged;
        event Action<bool> HasVPNFeaturesChanged;
        event Action<bool> PremiumTrialAvailableChanged;
        event Action<DateTime?> PremiumExpirationDateChanged;
        event Action<DateTime?> PremiumTrialExpirationDateChanged;
        event Action<DateTime?> VPNExpirationDateChanged;
        event Action<string> EntitlementTermTypeChanged;
        event Action<int> EntitlementVolumePurchasedChanged;
        event Action<int> EntitlementVolumeUsedChanged;
        event Action<bool> AutoRenewChanged;
        event Action<AccountOwnerData> AccountOwnerDataChanged;
        /// <summary>Answer to ActivateV2, AuthorizeAndActivate and Verify2FAToActivate.</summary>
        event Action<ActivationResponseData> NewActivationResponse;
        /// <summary>Answer to StartTrialV2.</summary>
        event Action<_ReturnCode> StartTrialResponse;
        /// <summary>Answer to GenerateOneTimeCode.</summary>
        event Action<MBCodeData> MBCodeGenerationResponse;
        /// <summary>
        /// Premium and privacy are tracked separately, each with its own state, module info,
        /// expiration date and change event.
        /// </summary>
        _LicenseStateEnum LicenseStatePremium { get; }
        _LicenseStateEnum LicenseStatePrivacy { get; }
        LicenseModuleInfo PremiumModule { get; }
        LicenseModuleInfo PrivacyModule { get; }
        bool HasPremiumFeatures { get; }
        bool HasVPNFeatures { get; }
        bool IsPlusTrial { get; }
        bool PremiumTrialAvailable { get; }
        bool CanStopPremiumTrial { get; }
        bool MyAccountUpgradeAvailable { get; }
        DateTime? PremiumExpirationDate { get; }
        DateTime? PremiumTrialExpirationDate { get; }
        DateTime? PrivacyExpirationDate { get; }
        bool EntitlementAutoRenew { get; }
        string EntitlementTermType { get; }
        int EntitlementVolumePurchased { get; }
        int EntitlementVolumeUsed { get; }
        AccountOwnerData AccountOwnerData { get; }
        /// <summary>
        /// EncryptionService hashes MachineId together with the machine name into its AES key, so
        /// the encrypted token depends on this value.
        /// </summary>
        string MachineId { get; }
        string ComputerName { get; }
        /// <summary>
        /// EncryptionService encrypts this token and returns an empty string instead when the token
        /// is null or empty.
        /// </summary>
        string InstallationToken { get; }
        string RenewLink { get; }
        string UpgradeLink { get; }
        string AdditionalSeatsLink { get; }
        void Check();
        void ActivateV2(string keyOrCode, _LicenseRedeemMethod redeemMethod);
        void AuthorizeAndActivate(string email, string password);
        void Verify2FAToActivate(string authCode);
        void GenerateOneTimeCode();
        void Deactivate();
        void StartTrialV2(_LicenseModule module);
        void EndTrialV2(_LicenseModule module);
        string ToDisplayLicenseString();
    }
}
