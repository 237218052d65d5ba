// Stands in for the protection engine's type-library enum _UpdateResult (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _UpdateResult
    {
        UPDATE_RESULT_NONE = 0,
        UPDATE_RESULT_CHECK = 1,
        UPDATE_RESULT_DOWNLOAD = 2,
        UPDATE_RESULT_INSTALL = 3,
        UPDATE_RESULT_FAILED = 4
    }
}
