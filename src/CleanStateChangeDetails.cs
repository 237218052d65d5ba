using Draberia.Protection.Interop;

namespace PelvaZo
{
    /// <summary>Raised by the clean service when a clean started by ClientType changes state.</summary>
    public class CleanStateChangeDetails
    {
        public _CleanState CleanState { get; set; }
        public _ClientType ClientType { get; set; }
        public int NumRemediatedItems { get; set; }
    }
}
