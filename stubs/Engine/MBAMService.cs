// Stands in for the protection engine's main service: connection, log level, delayed start and product data (a plain stand-in whose settings are kept in the engine store).
using Draberia.Protection.Interop;
using Microsoft.Extensions.Logging;
using PelvaZo.Core;
using PelvaZo.Services.Exceptions;
using PelvaZo.Services.Interfaces;

namespace PelvaZo.Engine
{
    public class MBAMService : IMBAMService
    {
        private readonly ILogger _logger;
        private readonly EngineStore _store;
        private readonly ILicenseService _licenseService;
        private readonly Kept _state;
        private volatile bool _connected;

        public MBAMService(ILogger<MBAMService> logger, EngineStore store, ILicenseService licenseService)
        {
            _logger = logger;
            _store = store;
            _licenseService = licenseService;
            _state = store.Load<Kept>(nameof(MBAMService));
        }

        public event Action<_SCLogLevel> LogLevelChanged;
        public event Action<bool> DelayedStartChanged;
        public event Action<int> DelayIntervalChanged;
        public event Action UIComponentsUpdated;
        public event Action ServiceStopping;
        public event Action ShutdownUI;

        public object TryAccessSolsalixController => _connected ? this : throw new SolsalixServiceNotRespondingException();

        public _SCLogLevel LogLevel { get => _state.LogLevel; set => Set(ref _state.LogLevel, value, LogLevelChanged); }

        /// <summary>Delayed start comes with Premium: without it the engine keeps the setting as it is and reads it as off.</summary>
        public bool DelayedStart
        {
            get => _state.DelayedStart && _licenseService.HasPremiumFeatures;
            set
            {
                if (_licenseService.HasPremiumFeatures) Set(ref _state.DelayedStart, value, DelayedStartChanged);
            }
        }

        public int DelayInterval { get => _state.DelayInterval; set => Set(ref _state.DelayInterval, value, DelayIntervalChanged); }

        public string ProductCode => CommonStrings.ProgramName;
        public string ProductVersion { get; } = typeof(MBAMService).Assembly.GetName().Version?.ToString();
        public string ShortProductName => "Draberia";
        public string LongProductName => "Draberia Premium";
        /// <summary>Installed without an affiliate.</summary>
        public string AffiliateId => null;

        public void Connect()
        {
            _connected = true;
            _logger.LogInformation("Connected to the protection engine stand-in, version {Version}", ProductVersion);
        }

        /// <summary>The stand-in never updates the UI files, so there is no UI update to proceed with.</summary>
        public void ProceedWithUIUpdate(uint sessionId)
        {
            _logger.LogInformation("ProceedWithUIUpdate({SessionId}): no UI update is pending", sessionId);
        }

        private void Set<T>(ref T field, T value, Action<T> changed)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            _store.Save(nameof(MBAMService), _state);
            changed?.Invoke(value);
        }

        /// <summary>What the engine keeps, with the defaults of a fresh install.</summary>
        private class Kept
        {
            public _SCLogLevel LogLevel = _SCLogLevel.SC_LOG_LEVEL_INFO;
            public bool DelayedStart;
            public int DelayInterval = 15000;
        }
    }
}
