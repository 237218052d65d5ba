// Stands in for the protection engine's type-library enum _CCErrorCode (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _CCErrorCode
    {
        CCERR_OK = 0,
        ERR_NEEDS_DELETE_ON_REBOOT = 1,
        CCERR_FAILED = 2
    }
}
