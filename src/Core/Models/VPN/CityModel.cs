namespace PelvaZo.Core.Models.VPN
{
    /// <summary>A VPN server city; its Id starts with the two-letter Id of its country.</summary>
    public class CityModel : DataModel
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }
}
