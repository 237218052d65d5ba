// Stands in for the protection engine's type-library enum _CCHistoryLogType (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _CCHistoryLogType
    {
        Scan = 0,
        CC_LOGTYPE_DETECTION = 0,
        Malware = 1,
        CC_HISTORY_MALWARE_LOG = 1,
        Exploit = 2,
        CC_HISTORY_EXPLOIT_LOG = 2,
        Ransomware = 3,
        CC_HISTORY_RANSOMWARE_LOG = 3,
        Website = 4,
        CC_HISTORY_MWAC_LOG = 4,
        Restore = 5
    }
}
