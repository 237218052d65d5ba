// Stands in for the protection engine's self-protection (SP) service (a plain in-memory stand-in that enables nothing without Premium).
using Draberia.Protection.Interop;
using PelvaZo.Services.Interfaces;

namespace PelvaZo.Engine
{
    public class SPService : ISPService
    {
        private const _SProtState Off = 0;

        private readonly ILicenseService _licenseService;

        public SPService(ILicenseService licenseService)
        {
            _licenseService = licenseService;
        }

        public event Action SPProtectionStateChanged;
        public event Action SPStartModeChanged;

        /// <summary>Self-protection needs Premium, so a fresh free install starts with it off.</summary>
        public _SProtState ProtectionState { get; private set; } = Off;

        public _SpStartMode StartMode { get; private set; } = _SpStartMode.SP_START_NORMAL;

        /// <summary>Refused without Premium, as SetStartMode is: nothing changes and nothing is raised.</summary>
        public void EnableProtection()
        {
            if (_licenseService.HasPremiumFeatures) SetProtectionState(_SProtState.SPROT_ENABLED);
        }

        public void DisableProtection() => SetProtectionState(Off);

        public void SetStartMode(_SpStartMode startMode)
        {
            if (StartMode == startMode || !_licenseService.HasPremiumFeatures) return;
            StartMode = startMode;
            SPStartModeChanged?.Invoke();
        }

        private void SetProtectionState(_SProtState state)
        {
            if (ProtectionState == state) return;
            ProtectionState = state;
            SPProtectionStateChanged?.Invoke();
        }
    }
}
