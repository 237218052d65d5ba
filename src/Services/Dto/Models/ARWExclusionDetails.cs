/*
 * An exclusion entry: its identifier, its data string and the engine's exclusion type for it.
 */
using Draberia.Protection.Interop;

namespace PelvaZo.Services.Dto.Models
{
    public class ARWExclusionDetails
    {
        public string ID { get; set; }
        public string Data { get; set; }
        public _ArwExclusionType ExclusionType { get; set; }
    }
}
