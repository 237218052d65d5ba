// Stands in for the protection engine's type-library enum _MWACAction (COM interop, Draberia.Protection.Interop).
namespace Draberia.Protection.Interop
{
    public enum _MWACAction
    {
        MWAC_ACTION_IGNORE = 0,
        MWAC_ACTION_QUARANTINE = 1,
        MWAC_ACTION_TERMINATE = 2
    }
}
