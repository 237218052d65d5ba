// Stands in for the protection engine's type-library enum _LicenseModule (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _LicenseModule
    {
        kLicenseModulePremium = 0,
        LicenseModule_Premium = 0,
        PREMIUM = 0,
        LM_MB3 = 0,
        LicenseMonitor = 0
    }
}
