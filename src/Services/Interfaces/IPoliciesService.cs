namespace PelvaZo.Services.Interfaces
{
    public interface IPoliciesService
    {
        event Action<string> DisplayLanguageChanged;
        event Action<bool> AutoStartServiceChanged;
        event Action<bool> EnableContextMenuChanged;
        event Action<bool> NotifyWhenFullUpdatesAvailableChanged;
        event Action<bool> ShowRealTimeNotificationChanged;
        event Action<bool> ShowSystemTrayNotificationChanged;
        event Action<uint> CloseNotifyChanged;
        event Action<bool> UseProxyServerChanged;
        event Action<bool> ProxyNeedAuthChanged;
        event Action<bool> RestrictAccessChanged;
        event Action<uint> ProtectedAreasChanged;
        /// <summary>Raised when the tamper protection password changes.</summary>
        event Action<bool> TamperProtectionChanged;
        /// <summary>Language code such as "en-US"; null when none is set.</summary>
        string DisplayLanguage { get; set; }
        bool AutoStartService { get; set; }
        bool EnableContextMenu { get; set; }
        bool NotifyWhenFullUpdatesAvailable { get; set; }
        bool ShowRealTimeNotification { get; set; }
        bool ShowSystemTrayNotification { get; set; }
        /// <summary>Milliseconds before a tray notification closes; 0 keeps it open.</summary>
        uint CloseNotifyTimeout { get; set; }
        bool UseProxyServer { get; set; }
        string ProxyServer { get; set; }
        uint ProxyPort { get; set; }
        bool ProxyNeedAuth { get; set; }
        string ProxyUserName { get; set; }
        string ProxyPassword { get; set; }
        /// <summary>Tamper protection: RestrictAccess turns the password lock on, ProtectedAreas is the mask of locked areas.</summary>
        bool RestrictAccess { get; set; }
        string Password { get; set; }
        uint ProtectedAreas { get; set; }
        /// <summary>Settings another client stored under clientId, as JSON; null when there are none.</summary>
        string LoadClientData(string clientId);
    }
}
