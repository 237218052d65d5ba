/*
 * A scan exclusion entry: its identifier, the path it covers and its exclusion type.
 */
using Draberia.Protection.Interop;

namespace PelvaZo.Services.Dto.Models
{
    public class ScanExclusionDetails
    {
        public string ID { get; set; }
        public string Path { get; set; }
        public _ScanExclusionType ExclusionType { get; set; }
    }
}
