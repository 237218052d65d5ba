using Draberia.Protection.Interop;

namespace PelvaZo.Services.Interfaces
{
    public interface IMBAMService
    {
        event Action<_SCLogLevel> LogLevelChanged;
        event Action<bool> DelayedStartChanged;
        event Action<int> DelayIntervalChanged;
        /// <summary>The engine updated the UI files; the UI restarts through ProceedWithUIUpdate.</summary>
        event Action UIComponentsUpdated;
        /// <summary>The engine service is stopping (an update replaces it); the UI exits.</summary>
        event Action ServiceStopping;
        /// <summary>The engine asks the UI to close so that it can be started again.</summary>
        event Action ShutdownUI;
        /// <summary>Reading it throws when the connection to the engine service is gone.</summary>
        object TryAccessSolsalixController { get; }
        _SCLogLevel LogLevel { get; set; }
        bool DelayedStart { get; set; }
        /// <summary>Milliseconds.</summary>
        int DelayInterval { get; set; }
        string ProductCode { get; }
        string ProductVersion { get; }
        string ShortProductName { get; }
        string LongProductName { get; }
        string AffiliateId { get; }
        void Connect();
        /// <summary>Lets the engine restart the UI in the given Windows session (0 when the UI is closed).</summary>
        void ProceedWithUIUpdate(uint sessionId);
    }
}
