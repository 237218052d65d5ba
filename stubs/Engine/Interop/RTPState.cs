// Stands in for the protection engine's type-library enum _RTPState (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _RTPState
    {
        RTPStateOn = 1,
        RS_ENABLED = 1,
        RTP_Enabled = 1
    }
}
