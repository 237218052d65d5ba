// Stands in for the protection engine's type-library enum _ScanObjectType (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _ScanObjectType
    {
        FILE = 0,
        FOLDER = 1,
        PROCESS = 2,
        MODULE = 3,
        ARCHIVE = 4,
        STARTUPITEM = 5,
        REGISTRYKEY = 6,
        INTERNET_URL = 7
    }
}
