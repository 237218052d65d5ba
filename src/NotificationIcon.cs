/*
 * The kinds of icon a notification can be shown with, numbered from zero in the order listed.
 */
namespace PelvaZo
{
    public enum NotificationIcon
    {
        Normal,
        Success,
        Warning,
        Error,
        InfoRepair
    }
}
