namespace PelvaZo.Services.Dto.Models
{
    /// <summary>
    /// Another device of the user's account, as listed by the security advisor.
    /// </summary>
    public class SecurityAdvisorDevice
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
