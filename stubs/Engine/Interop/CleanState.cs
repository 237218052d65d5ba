// Stands in for the protection engine's type-library enum _CleanState (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _CleanState
    {
        CleanStateCleaning = 1,
        CleanStateCleaned = 2,
        CLEAN_STATE_COMPLETED = 2,
        CleanStateCleanedWithRebootRequired = 3,
        _CLEAN_STATE_NEEDSREBOOT = 3,
        CleanStateCleanedButQuarantineFailed = 4,
        CleanStateCleanInterrupted = 5,
        CLEAN_STATE_ERROR_GENERAL = 6,
        CLEAN_STATE_ERROR_MALWAREDELETEFAILED = 7,
        CLEAN_STATE_ERROR_LOCKDOWN = 8
    }
}
