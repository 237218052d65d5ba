/*
 * Wraps a single _ScanPhase value so scan progress moves as one object.
 */
using Draberia.Protection.Interop;

namespace PelvaZo.Services.Dto
{
    public class ScanProgressEvent
    {
        public _ScanPhase ScanPhase { get; set; }
    }
}
