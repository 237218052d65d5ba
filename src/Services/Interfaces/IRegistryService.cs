namespace PelvaZo.Services.Interfaces
{
    public interface IRegistryService
    {
        /// <summary>Whether tray notifications are given an OverrideCategory (a registry switch).</summary>
        bool GetNotificationsOverrideCategoryEnabled();
    }
}
