/*
 * Names the setting an OverridableSettings row forces, held in its Type.
 */
namespace PelvaZo.Data
{
    public enum OverrideSetting
    {
        SystemIdle,
        ScanNewDownloads
    }
}
