/*
 * Identifies, by its ID, the one quarantine item that was removed.
 */
namespace PelvaZo.Services.Dto.Models
{
    public class QuarantineItemRemovedDetails
    {
        public string QuarantineItemId { get; set; }
    }
}
