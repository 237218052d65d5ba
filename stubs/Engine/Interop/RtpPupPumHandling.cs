// Stands in for the protection engine's type-library enum _RtpPupPumHandling (COM interop, Draberia.Protection.Interop).
// Cast from the same combo-box index as _PupPumHandling, so it keeps the same numbering.
namespace Draberia.Protection.Interop
{
    public enum _RtpPupPumHandling
    {
        PUP_HANDLING_DELETE = 0,
        PUP_HANDLING_IGNORE = 1,
        PUP_HANDLING_QUARANTINE = 2
    }
}
