/*
 * Top-level pages of the main content region: dashboard or settings.
 */
namespace PelvaZo.Core.Enums
{
    public enum MainNavigationPage
    {
        Dashboard,
        Settings
    }
}
