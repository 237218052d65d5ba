/*
 * Why the main window closes: the user, or game mode starting.
 */
namespace PelvaZo.Core.Enums
{
    public enum CloseReason
    {
        UserInitiated,
        GameModeStarted
    }
}
