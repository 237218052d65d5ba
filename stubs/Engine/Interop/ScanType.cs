// Stands in for the protection engine's type-library enum _ScanType (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _ScanType
    {
        SCAN_TYPE_THREAT = 1,
        ST_MALWARE = 1,
        SCAN_TYPE_QUICK = 2,
        ScanType_Quick = 2,
        ScanType_Flash = 2,
        Quick = 2,
        SCAN_TYPE_CUSTOM = 3,
        ScanType_Custom = 3,
        ST_CUSTOM = 3
    }
}
