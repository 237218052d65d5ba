// Stands in for the protection engine's main service: connection, log level, delayed start and product data (a plain in-memory stand-in).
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
        private volatile bool _connected;
        private _SCLogLevel _logLevel = _SCLogLevel.SC_LOG_LEVEL_INFO;
        private bool _delayedStart;
        private int _delayInterval = 15000;

        public MBAMService(ILogger<MBAMService> logger)
        {
            _logger = logger;
        }

        public event Action<_SCLogLevel> LogLevelChanged;
        public event Action<bool> DelayedStartChanged;
        public event Action<int> DelayIntervalChanged;
        public event Action UIComponentsUpdated;
        public event Action ServiceStopping;
        public event Action ShutdownUI;

        public object TryAccessSolsalixController => _connected ? this : throw new SolsalixServiceNotRespondingException();

        public _SCLogLevel LogLevel { get => _logLevel; set => Set(ref _logLevel, value, LogLevelChanged); }
        public bool DelayedStart { get => _delayedStart; set => Set(ref _delayedStart, value, DelayedStartChanged); }
        public int DelayInterval { get => _delayInterval; set => Set(ref _delayInterval, value, DelayIntervalChanged); }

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
