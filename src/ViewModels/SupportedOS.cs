/*
 * Operating systems named in one list, for use across the view models.
 */
namespace PelvaZo.ViewModels
{
    public enum SupportedOS
    {
        Windows,
        Mac,
        Android,
        IOS
    }
}
