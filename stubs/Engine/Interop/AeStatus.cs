// Stands in for the protection engine's type-library enum _AeStatus (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _AeStatus
    {
        AE_Misconfigured = 0,
        AeStatusStarting = 1,
        AeStatusStarted = 2,
        AE_Running = 2,
        AeStatusEnabled = 3,
        AeStatusStopping = 4,
        AeStatusKernelDriverError = 5,
        AeStatusGeneralError = 6
    }
}
