using Prism.Regions;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>What the tray shows for a notification: the view, its parameters and the popup options.</summary>
    public interface ITrayNotificationParameters
    {
        string ViewName { get; }
        NavigationParameters NavigationParameters { get; }
        TrayNotificationOptions TrayConfiguration { get; }
    }
}
