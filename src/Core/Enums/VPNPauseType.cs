/*
 * VPN pause lengths; Duration15Min is the same value as Pause15Min.
 */
namespace PelvaZo.Core.Enums
{
    public enum VPNPauseType
    {
        Pause15Min,
        Pause30Min,
        Pause1Hour,
        Duration15Min = Pause15Min
    }
}
