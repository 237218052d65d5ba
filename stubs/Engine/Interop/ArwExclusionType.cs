// Stands in for the protection engine's type-library enum _ArwExclusionType (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _ArwExclusionType
    {
        ArwExclusionType_Path = 0,
        ArwExclusionType_Hash = 1
    }
}
