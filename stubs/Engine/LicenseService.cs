// Stands in for the protection engine's licence service (a plain in-memory stand-in): free and
// unlicensed; every activation, sign-in, code and trial request is refused with an error code.
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Draberia.Protection.Interop;
using Microsoft.Extensions.Logging;
using PelvaZo.Services.Dto.Models;
using PelvaZo.Services.Interfaces;
using MBCodeData = PelvaZo.Services.MBCodeData;
using TranslationService = PelvaZo.Services.TranslationService;

namespace PelvaZo.Engine
{
    public class LicenseService : ILicenseService
    {
        private readonly ILogger _logger;

        public LicenseService(ILogger<LicenseService> logger)
        {
            _logger = logger;
        }

        // The state never changes, so the change events are never raised.
        public event Action<_LicenseStateEnum> LicenseStatePremiumChanged;
        public event Action<_LicenseStateEnum> LicenseStatePrivacyChanged;
        public event Action<bool> HasVPNFeaturesChanged;
        public event Action<bool> PremiumTrialAvailableChanged;
        public event Action<DateTime?> PremiumExpirationDateChanged;
        public event Action<DateTime?> PremiumTrialExpirationDateChanged;
        public event Action<DateTime?> VPNExpirationDateChanged;
        public event Action<string> EntitlementTermTypeChanged;
        public event Action<int> EntitlementVolumePurchasedChanged;
        public event Action<int> EntitlementVolumeUsedChanged;
        public event Action<bool> AutoRenewChanged;
        public event Action<AccountOwnerData> AccountOwnerDataChanged;
        public event Action<ActivationResponseData> NewActivationResponse;
        public event Action<_ReturnCode> StartTrialResponse;
        public event Action<MBCodeData> MBCodeGenerationResponse;

        public _LicenseStateEnum LicenseStatePremium => _LicenseStateEnum.LicenseStateFree;
        public _LicenseStateEnum LicenseStatePrivacy => _LicenseStateEnum.LicenseStateFree;
        public LicenseModuleInfo PremiumModule { get; } = FreeModule();
        public LicenseModuleInfo PrivacyModule { get; } = FreeModule();
        public bool HasPremiumFeatures => UiUtils.IsLicensedUser(LicenseStatePremium);
        public bool HasVPNFeatures => UiUtils.IsLicensedUser(LicenseStatePrivacy);
        public bool IsPlusTrial => LicenseStatePremium == _LicenseStateEnum.LicenseStatePremiumTrial && LicenseStatePrivacy == _LicenseStateEnum.LicenseStatePremiumTrial;
        /// <summary>No trial is offered: the stand-in never grants one.</summary>
        public bool PremiumTrialAvailable => false;
        public bool CanStopPremiumTrial => LicenseStatePremium == _LicenseStateEnum.LicenseStatePremiumTrial;
        public DateTime? PremiumExpirationDate => null;
        public DateTime? PremiumTrialExpirationDate => null;
        public DateTime? PrivacyExpirationDate => null;
        public bool EntitlementAutoRenew => false;
        public string EntitlementTermType => null;
        public int EntitlementVolumePurchased => PremiumModule.Properties.EntitlementVolumePurchased;
        public int EntitlementVolumeUsed => PremiumModule.Properties.EntitlementVolumeUsed;
        /// <summary>No account is signed in: every field is empty.</summary>
        public AccountOwnerData AccountOwnerData { get; } = new AccountOwnerData();
        public string MachineId { get; } = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToString();
        public string ComputerName => Environment.MachineName;
        public string InstallationToken { get; } = Guid.NewGuid().ToString();
        // Without a subscription there is nothing to upgrade and the licence server hands out no links.
        public bool MyAccountUpgradeAvailable => false;
        public string RenewLink => null;
        public string UpgradeLink => null;
        public string AdditionalSeatsLink => null;

        /// <summary>Re-reads the licence: it is still free, so nothing changes and nothing is raised.</summary>
        public void Check()
        {
            _logger.LogInformation("Licence check: {State}", LicenseStatePremium);
        }

        public void ActivateV2(string keyOrCode, _LicenseRedeemMethod redeemMethod)
        {
            Refuse(redeemMethod, redeemMethod switch
            {
                _LicenseRedeemMethod.LRM_MBAMCODE => _ReturnCode.RETCODE_INVALID_MB_CODE,
                _LicenseRedeemMethod.LRM_SUBSCRIPTION or _LicenseRedeemMethod.LicenseRedeemMethod_AutoActivateEndpoint => _ReturnCode.RETCODE_NO_SUBSCRIPTION_FOUND,
                _ => _ReturnCode.RETCODE_INVALID_LICENSE_KEY
            });
        }

        public void AuthorizeAndActivate(string email, string password)
        {
            Refuse(_LicenseRedeemMethod.LRM_SUBSCRIPTION, _ReturnCode.RETCODE_ACCOUNT_LOGON_FAILED);
        }

        public void Verify2FAToActivate(string authCode)
        {
            Refuse(_LicenseRedeemMethod.LRM_SUBSCRIPTION, _ReturnCode.RETCODE_INVALID_AUTHORIZATION_STEP_UP_CODE);
        }

        public void GenerateOneTimeCode()
        {
            _logger.LogWarning("One-time code refused: {Code}", _ReturnCode.RETCODE_NO_SUBSCRIPTION_FOUND);
            Answer(() => MBCodeGenerationResponse?.Invoke(new MBCodeData { ReturnCode = _ReturnCode.RETCODE_NO_SUBSCRIPTION_FOUND }));
        }

        /// <summary>Nothing is activated, so there is nothing to deactivate.</summary>
        public void Deactivate()
        {
            _logger.LogInformation("Deactivate: the licence is already free");
        }

        public void StartTrialV2(_LicenseModule module)
        {
            _logger.LogWarning("Trial of {Module} refused: {Code}", module, _ReturnCode.RETCODE_NO_SUBSCRIPTION_FOUND);
            Answer(() => StartTrialResponse?.Invoke(_ReturnCode.RETCODE_NO_SUBSCRIPTION_FOUND));
        }

        /// <summary>No trial runs, so there is none to end.</summary>
        public void EndTrialV2(_LicenseModule module)
        {
            _logger.LogInformation("EndTrialV2({Module}): no trial is running", module);
        }

        public string ToDisplayLicenseString() => TranslationService.GetValue("Free");

        private static LicenseModuleInfo FreeModule() => new LicenseModuleInfo { Properties = new LicenseModuleProperties { LicenseState = "Free" } };

        private void Refuse(_LicenseRedeemMethod redeemMethod, _ReturnCode returnCode)
        {
            _logger.LogWarning("Activation by {Method} refused: {Code}", redeemMethod, returnCode);
            Answer(() => NewActivationResponse?.Invoke(new ActivationResponseData { LicenseRedeemMethod = redeemMethod, ReturnCode = returnCode }));
        }

        /// <summary>
        /// The answer comes after the request returns, as the licence server's would: posted to the
        /// caller's synchronization context (after the result dialog it opened), else the thread pool.
        /// </summary>
        private static void Answer(Action raise)
        {
            var context = SynchronizationContext.Current;
            if (context != null)
            {
                context.Post(_ => raise(), null);
            }
            else
            {
                Task.Run(raise);
            }
        }
    }
}
