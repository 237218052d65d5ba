// Stands in for the protection engine's type-library enum _RTPStatus (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _RTPStatus
    {
        RTP_Misconfigured = 0,
        RTPStatusStarting = 1,
        RTPStatusStarted = 2,
        RTP_Running = 2,
        RTPStatusEnabled = 3,
        RTPStatusStopping = 4,
        RTPStatusKernelDriverError = 5,
        RTPStatusGeneralError = 6
    }
}
