namespace PelvaZo.Services.Iris.Models.ControlStatementChain
{
    /// <summary>An Iris template image, one URL per theme.</summary>
    public class Image
    {
        public string LightUrl { get; set; }
        public string DarkUrl { get; set; }
    }
}
