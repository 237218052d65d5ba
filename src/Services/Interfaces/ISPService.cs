/*
 * Its two change events carry no value, so handlers read ProtectionState or StartMode again after
 * each one.
 */
using Draberia.Protection.Interop;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>Self-protection of the program's own files and processes.</summary>
    public interface ISPService
    {
        event Action SPProtectionStateChanged;
        event Action SPStartModeChanged;
        _SProtState ProtectionState { get; }
        _SpStartMode StartMode { get; }
        void EnableProtection();
        void DisableProtection();
        void SetStartMode(_SpStartMode startMode);
    }
}
