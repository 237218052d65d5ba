// Stands in for the protection engine's type-library enum _LicenseRedeemMethod (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _LicenseRedeemMethod
    {
        LRM_KEY = 1,
        LRM_LicenseKey = 1,
        LRM_MBAMCODE = 2,
        LRM_LicenseCode = 2,
        LRM_SUBSCRIPTION = 3,
        LicenseRedeemMethod_AutoActivateEndpoint = 4
    }
}
