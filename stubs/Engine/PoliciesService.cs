// Stands in for the protection engine's policies service (a plain in-memory stand-in).
using PelvaZo.Services.Interfaces;

namespace PelvaZo.Engine
{
    public class PoliciesService : IPoliciesService
    {
        private string _displayLanguage;
        private bool _autoStartService = true;
        private bool _enableContextMenu = true;
        private bool _notifyWhenFullUpdatesAvailable = true;
        private bool _showRealTimeNotification = true;
        private bool _showSystemTrayNotification = true;
        private uint _closeNotifyTimeout = 120000;
        private bool _useProxyServer;
        private bool _proxyNeedAuth;
        private bool _restrictAccess;
        private string _password = string.Empty;
        private uint _protectedAreas;

        public event Action<string> DisplayLanguageChanged;
        public event Action<bool> AutoStartServiceChanged;
        public event Action<bool> EnableContextMenuChanged;
        public event Action<bool> NotifyWhenFullUpdatesAvailableChanged;
        public event Action<bool> ShowRealTimeNotificationChanged;
        public event Action<bool> ShowSystemTrayNotificationChanged;
        public event Action<uint> CloseNotifyChanged;
        public event Action<bool> UseProxyServerChanged;
        public event Action<bool> ProxyNeedAuthChanged;
        public event Action<bool> RestrictAccessChanged;
        public event Action<uint> ProtectedAreasChanged;
        public event Action<bool> TamperProtectionChanged;

        public string DisplayLanguage { get => _displayLanguage; set => Set(ref _displayLanguage, value, DisplayLanguageChanged); }
        public bool AutoStartService { get => _autoStartService; set => Set(ref _autoStartService, value, AutoStartServiceChanged); }
        public bool EnableContextMenu { get => _enableContextMenu; set => Set(ref _enableContextMenu, value, EnableContextMenuChanged); }
        public bool NotifyWhenFullUpdatesAvailable { get => _notifyWhenFullUpdatesAvailable; set => Set(ref _notifyWhenFullUpdatesAvailable, value, NotifyWhenFullUpdatesAvailableChanged); }
        public bool ShowRealTimeNotification { get => _showRealTimeNotification; set => Set(ref _showRealTimeNotification, value, ShowRealTimeNotificationChanged); }
        public bool ShowSystemTrayNotification { get => _showSystemTrayNotification; set => Set(ref _showSystemTrayNotification, value, ShowSystemTrayNotificationChanged); }
        public uint CloseNotifyTimeout { get => _closeNotifyTimeout; set => Set(ref _closeNotifyTimeout, value, CloseNotifyChanged); }
        public bool UseProxyServer { get => _useProxyServer; set => Set(ref _useProxyServer, value, UseProxyServerChanged); }
        public string ProxyServer { get; set; } = string.Empty;
        public uint ProxyPort { get; set; }
        public bool ProxyNeedAuth { get => _proxyNeedAuth; set => Set(ref _proxyNeedAuth, value, ProxyNeedAuthChanged); }
        public string ProxyUserName { get; set; } = string.Empty;
        public string ProxyPassword { get; set; } = string.Empty;
        public bool RestrictAccess { get => _restrictAccess; set => Set(ref _restrictAccess, value, RestrictAccessChanged); }
        public uint ProtectedAreas { get => _protectedAreas; set => Set(ref _protectedAreas, value, ProtectedAreasChanged); }

        /// <summary>TamperProtectionChanged carries whether a password is now set.</summary>
        public string Password
        {
            get => _password;
            set => Set(ref _password, value, password => TamperProtectionChanged?.Invoke(!string.IsNullOrEmpty(password)));
        }

        /// <summary>No other client has stored its settings with this engine.</summary>
        public string LoadClientData(string clientId) => null;

        private static void Set<T>(ref T field, T value, Action<T> changed)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            changed?.Invoke(value);
        }
    }
}
