// Stands in for the protection engine's type-library enum _RTPAction (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _RTPAction
    {
        RTP_ACTION_ALLOW = 0,
        RTP_ACTION_QUARANTINE = 1,
        RTP_ACTION_REBOOT = 2
    }
}
