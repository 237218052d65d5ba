/*
 * An exclusion entry with its identifier and the path it covers.
 */
namespace PelvaZo.Services.Dto.Models
{
    public class AEExclusionDetails
    {
        public string ID { get; set; }
        public string Path { get; set; }
    }
}
