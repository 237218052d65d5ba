namespace PelvaZo.Services.Dto.Models
{
    /// <summary>Brute force protection settings of web protection.</summary>
    public class BFPSettings
    {
        public bool IsBFPEnabled { get; set; }
    }
}
