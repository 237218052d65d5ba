// Stands in for the protection engine's type-library enum _AeOptionName (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _AeOptionName
    {
        AE_Option_Block_Untrusted_Attachments = 0,
        AeOptionBottomUpASLR = 1,
        AeOptionCallerCheck = 2,
        AeOptionCallerCheckX64 = 3,
        AeOptionDep = 4,
        AeOptionDepBypass = 5,
        AeOptionDisableVBLib = 6,
        AeOptionDynamicHeapSpray = 7,
        AeOptionEmailClientScriptingAbusePrevent = 8,
        AeOptionFingerPrintDetect = 9,
        AeOptionHeapSpray = 10,
        AeOptionIeVBScriptPayload = 11,
        AeOptionLoadLibrary = 12,
        AeOptionMaliciousCode = 13,
        AeOptionMemProtect = 14,
        AeOptionMessageBox = 15,
        AeOptionOfficeBatchCommandAbusePrevent = 16,
        AeOptionOfficeExcelMacroAbusePrevent = 17,
        AeOptionOfficeLoadingPointsAbusePrevent = 18,
        AeOptionOfficeScriptingAbusePrevent = 19,
        AeOptionOfficeVbaAbusePrevent = 20,
        AeOptionOfficeVbeAbusePrevent = 21,
        AeOptionOfficeWmiAbusePrevent = 22,
        AeOptionSimExecFlow = 23,
        AeOptionSimExecFlowX64 = 24,
        AeOptionStackPivot = 25
    }
}
