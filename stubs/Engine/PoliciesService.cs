// Stands in for the protection engine's policies service (a plain stand-in whose settings are kept in the engine store).
using PelvaZo.Services.Interfaces;

namespace PelvaZo.Engine
{
    public class PoliciesService : IPoliciesService
    {
        private readonly EngineStore _store;
        private readonly ILicenseService _licenseService;
        private readonly Kept _state;

        public PoliciesService(EngineStore store, ILicenseService licenseService)
        {
            _store = store;
            _licenseService = licenseService;
            _state = store.Load<Kept>(nameof(PoliciesService));
        }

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

        public string DisplayLanguage { get => _state.DisplayLanguage; set => Set(ref _state.DisplayLanguage, value, DisplayLanguageChanged); }
        public bool AutoStartService { get => _state.AutoStartService; set => Set(ref _state.AutoStartService, value, AutoStartServiceChanged); }
        public bool EnableContextMenu { get => _state.EnableContextMenu; set => Set(ref _state.EnableContextMenu, value, EnableContextMenuChanged); }
        public bool NotifyWhenFullUpdatesAvailable { get => _state.NotifyWhenFullUpdatesAvailable; set => Set(ref _state.NotifyWhenFullUpdatesAvailable, value, NotifyWhenFullUpdatesAvailableChanged); }

        /// <summary>Real-time notifications come with Premium: without it the engine keeps the setting as it is and reads it as off.</summary>
        public bool ShowRealTimeNotification
        {
            get => _state.ShowRealTimeNotification && _licenseService.HasPremiumFeatures;
            set
            {
                if (_licenseService.HasPremiumFeatures) Set(ref _state.ShowRealTimeNotification, value, ShowRealTimeNotificationChanged);
            }
        }

        public bool ShowSystemTrayNotification { get => _state.ShowSystemTrayNotification; set => Set(ref _state.ShowSystemTrayNotification, value, ShowSystemTrayNotificationChanged); }
        public uint CloseNotifyTimeout { get => _state.CloseNotifyTimeout; set => Set(ref _state.CloseNotifyTimeout, value, CloseNotifyChanged); }
        public bool UseProxyServer { get => _state.UseProxyServer; set => Set(ref _state.UseProxyServer, value, UseProxyServerChanged); }
        public string ProxyServer { get => _state.ProxyServer; set => Set(ref _state.ProxyServer, value, null); }
        public uint ProxyPort { get => _state.ProxyPort; set => Set(ref _state.ProxyPort, value, null); }
        public bool ProxyNeedAuth { get => _state.ProxyNeedAuth; set => Set(ref _state.ProxyNeedAuth, value, ProxyNeedAuthChanged); }
        public string ProxyUserName { get => _state.ProxyUserName; set => Set(ref _state.ProxyUserName, value, null); }
        public string ProxyPassword { get => _state.ProxyPassword; set => Set(ref _state.ProxyPassword, value, null); }
        public bool RestrictAccess { get => _state.RestrictAccess; set => Set(ref _state.RestrictAccess, value, RestrictAccessChanged); }
        public uint ProtectedAreas { get => _state.ProtectedAreas; set => Set(ref _state.ProtectedAreas, value, ProtectedAreasChanged); }

        /// <summary>TamperProtectionChanged carries whether a password is now set.</summary>
        public string Password
        {
            get => _state.Password;
            set => Set(ref _state.Password, value, password => TamperProtectionChanged?.Invoke(!string.IsNullOrEmpty(password)));
        }

        /// <summary>No other client has stored its settings with this engine.</summary>
        public string LoadClientData(string clientId) => null;

        private void Set<T>(ref T field, T value, Action<T> changed)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            _store.Save(nameof(PoliciesService), _state);
            changed?.Invoke(value);
        }

        /// <summary>What the engine keeps, with the defaults of a fresh install.</summary>
        private class Kept
        {
            public string DisplayLanguage;
            public bool AutoStartService = true;
            public bool EnableContextMenu = true;
            public bool NotifyWhenFullUpdatesAvailable = true;
            public bool ShowRealTimeNotification = true;
            public bool ShowSystemTrayNotification = true;
            public uint CloseNotifyTimeout = 120000;
            public bool UseProxyServer;
            public string ProxyServer = string.Empty;
            public uint ProxyPort;
            public bool ProxyNeedAuth;
            public string ProxyUserName = string.Empty;
            public string ProxyPassword = string.Empty;
            public bool RestrictAccess;
            public string Password = string.Empty;
            public uint ProtectedAreas;
        }
    }
}
