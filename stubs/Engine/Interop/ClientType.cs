// Stands in for the protection engine's type-library enum _ClientType (COM interop, Draberia.Protection.Interop).
// Ordered: ScanThreatsViewModel handles ClientType <= SCANNER_CLIENT (the GUI's own client and the scanner).
namespace Draberia.Protection.Interop
{
    public enum _ClientType
    {
        CT_DEFAULT = 0,
        CLIENTTYPE_GUI = 0,
        PELVAZO_CLIENT = 0,
        SCANNER_CLIENT = 1,
        ClientTypePro = 2,
        ClientTypePremium = 3,
        ClientTypeReports = 4,
        ClientTypeCli = 5,
        ClientTypeCentrallyManaged = 6
    }
}
