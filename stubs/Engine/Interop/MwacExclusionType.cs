// Stands in for the protection engine's type-library enum _MwacExclusionType (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _MwacExclusionType
    {
        MwacExclusionType_Url = 0,
        MwacExclusionType_Ip = 1,
        MwacExclusionType_Application = 2,
        File = 2
    }
}
