// Stands in for the protection engine's type-library enum _ReturnCode (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _ReturnCode
    {
        RETCODE_SUCCESS = 0,
        rcOk = 0,
        RETCODE_AUTHORIZATION_STEP_UP_CODE_REQUIRED = 1,
        RETCODE_INVALID_AUTHORIZATION_STEP_UP_CODE = 2,
        RETCODE_INVALID_LICENSE_KEY = 3,
        RETCODE_INVALID_TRIAL_LICENSE_KEY = 4,
        RETCODE_INVALID_MB_CODE = 5,
        RETCODE_REGISTRATION_DEVICE_LIMIT = 6,
        RETCODE_NETWORK_ERROR = 7,
        RETCODE_NETWORK_TIMEOUT = 8,
        RETCODE_ACCOUNT_LOGON_FAILED = 9,
        RETCODE_ACCOUNT_LOCKED = 10,
        RETCODE_ACCOUNT_LOCKED_INVALID_ATTEMPT_COUNT = 11,
        RETCODE_NO_SUBSCRIPTION_FOUND = 12
    }
}
