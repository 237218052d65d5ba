// Stands in for the protection engine's type-library enum _UpdatePackageType (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _UpdatePackageType
    {
        Update_NONE = 0,
        Update_ENGINE = 1,
        UPDATE_PACKAGE_TYPE_INSTALLER = 1
    }
}
