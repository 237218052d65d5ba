// Stands in for the protection engine's type-library enum _RtpExclusionType (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _RtpExclusionType
    {
        RtpExclusionType_FilePath = 0,
        RtpExclusionType_Process = 1
    }
}
