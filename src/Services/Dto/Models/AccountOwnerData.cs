namespace PelvaZo.Services.Dto.Models
{
    /// <summary>Owner of the account the licence belongs to.</summary>
    public class AccountOwnerData
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MaskedEmail { get; set; }
    }
}
