using Prism.Regions;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>View model of a tray notification view.</summary>
    public interface INotificationAware
    {
        /// <summary>True once the user closed the notification or used one of its buttons.</summary>
        bool ClosedByUserInteraction { get; }
        void OnNotify(NavigationParameters parameters);
    }
}
