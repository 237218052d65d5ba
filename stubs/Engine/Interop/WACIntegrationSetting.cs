// Stands in for the protection engine's type-library enum _WACIntegrationSetting (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _WACIntegrationSetting
    {
        WACI_DISABLED = 0,
        WACI_ENABLED = 1
    }
}
