/*
 * An exclusion entry: its identifier, the path it covers and the engine's exclusion type.
 */
using Draberia.Protection.Interop;

namespace PelvaZo.Services.Dto.Models
{
    public class RTPExclusionDetails
    {
        public string ID { get; set; }
        public string Path { get; set; }
        public _RtpExclusionType ExclusionType { get; set; }
    }
}
