using PelvaZo.Services.Interfaces;
using Prism.Regions;

namespace PelvaZo.Services.Dto.Notifications
{
    /// <summary>
    /// What the tray needs to show a notification: the view, its navigation parameters and the
    /// tray options. Without a view name nothing is shown.
    /// </summary>
    public class TrayNotificationParameters : ITrayNotificationParameters
    {
        public string ViewName { get; set; }
        public NavigationParameters NavigationParameters { get; set; }
        public TrayNotificationOptions TrayConfiguration { get; set; }
    }
}
