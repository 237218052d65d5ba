// Stands in for the protection engine's type-library enum _MwacStatus (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _MwacStatus
    {
        MWAC_Misconfigured = 0,
        MwacStatusDisabled = 1,
        MwacStatusStarted = 2,
        MWAC_Running = 2,
        MwacStatusEnabled = 3,
        MwacStatusKernelDriverError = 5,
        MwacStatusGeneralError = 6
    }
}
