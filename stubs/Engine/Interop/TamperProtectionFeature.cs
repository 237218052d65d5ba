// Stands in for the protection engine's type-library enum _TamperProtectionFeature (COM interop, Draberia.Protection.Interop).
// Values are tamper-protection area bits (scheduler 1u, real-time settings 16u, as the uint callers use).
namespace Draberia.Protection.Interop
{
    public enum _TamperProtectionFeature : uint
    {
        SelfProtSchScheduler = 1,
        SelfProtRealTimeProt = 16
    }
}
