/*
 * Three kinds, numbered 0 to 2 in declaration order: Clean, MBSettings, Scanner.
 */
namespace PelvaZo.Services.Enums
{
    public enum ControllerConfigurationType
    {
        Clean,
        MBSettings,
        Scanner
    }
}
