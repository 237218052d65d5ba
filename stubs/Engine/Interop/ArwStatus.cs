// Stands in for the protection engine's type-library enum _ArwStatus (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _ArwStatus
    {
        ARW_Misconfigured = 0,
        ArwStatusStarting = 1,
        ArwStatusStarted = 2,
        ARW_Running = 2,
        ArwStatusEnabled = 3,
        ArwStatusStopping = 4,
        ArwStatusKernelDriverError = 5,
        ArwStatusGeneralError = 6
    }
}
