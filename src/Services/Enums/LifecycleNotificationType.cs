/*
 * Values run from 0 in order, so the default is Day2 and None is 7. Inserting a member renumbers
 * the ones after it.
 */
namespace PelvaZo.Services.Enums
{
    public enum LifecycleNotificationType
    {
        Day2,
        Day3,
        Day4,
        Day5,
        Day6,
        Day8,
        MillionBlocksPerDay,
        None,
        RTPTurnedOff,
        ScheduledScanOff,
        SettingsExploration,
        SettingsProtectionStats,
        VPNOff
    }
}
