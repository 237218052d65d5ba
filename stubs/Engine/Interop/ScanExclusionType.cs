// Stands in for the protection engine's type-library enum _ScanExclusionType (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _ScanExclusionType
    {
        FILE = 0,
        Exclusion_FilePath = 0,
        SE_TYPE_PATH = 0,
        FOLDER = 1,
        PROCESS = 2,
        MODULE = 3,
        Exclusion_ThreatName = 4,
        Exclusion_Cid = 5,
        Exclusion_Md5 = 6
    }
}
