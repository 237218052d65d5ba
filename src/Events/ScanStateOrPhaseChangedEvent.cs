using Draberia.Protection.Interop;
using Prism.Events;

namespace PelvaZo.Events
{
    /// <summary>Carries the last known scan state and phase together whenever either changes.</summary>
    public class ScanStateOrPhaseChangedEvent : PubSubEvent<(ScanState ScanState, _ScanPhase ScanPhase)>
    {
    }
}
