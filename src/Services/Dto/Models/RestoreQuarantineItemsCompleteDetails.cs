/*
 * Outcome of restoring quarantine items: the engine's error code and a Windows error number.
 */
using Draberia.Protection.Interop;

namespace PelvaZo.Services.Dto.Models
{
    public class RestoreQuarantineItemsCompleteDetails
    {
        public _CCErrorCode ErrorCode { get; set; }
        public int WinErrorCode { get; set; }
    }
}
