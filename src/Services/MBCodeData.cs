using Draberia.Protection.Interop;

namespace PelvaZo.Services
{
    /// <summary>
    /// The answer to a one-time code request. MBCode has no "MB-" prefix and ExpirationTime is an
    /// invariant-culture date text.
    /// </summary>
    public class MBCodeData
    {
        public _ReturnCode ReturnCode { get; set; }
        public string MBCode { get; set; }
        public string ExpirationTime { get; set; }
    }
}
