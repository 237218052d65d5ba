/*
 * Kinds of protection controller, numbered from zero in declaration order.
 */
namespace PelvaZo.Core.Enums
{
    public enum ProtectionControllerType
    {
        Scanner,
        RTP,
        Malware,
        Ransomware,
        ARW,
        Exploit,
        AE,
        MWAC,
        BruteForce
    }
}
