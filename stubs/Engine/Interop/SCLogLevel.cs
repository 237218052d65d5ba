// Stands in for the protection engine's type-library enum _SCLogLevel (COM interop, Draberia.Protection.Interop).
// Ordered: GeneralSettingsViewModel treats any level > SC_LOG_LEVEL_INFO as enhanced logging.
namespace Draberia.Protection.Interop
{
    public enum _SCLogLevel
    {
        SC_LOG_LEVEL_INFO = 0,
        SC_LOG_LEVEL_DEBUG = 1,
        LOGLEVEL_VERBOSE = 1
    }
}
