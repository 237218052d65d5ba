namespace PelvaZo.Services.Dto.Models
{
    /// <summary>Seats of the account, as the security advisor devices server reports them.</summary>
    public class DevicesVolumeInfo
    {
        public DevicesVolume Total { get; set; }
    }

    public class DevicesVolume
    {
        public int Available { get; set; }
        public int Purchased { get; set; }
    }
}
