namespace PelvaZo.Core.Models
{
    /// <summary>Main window placement in device-independent units, and the screen it was on.</summary>
    public class WindowLayout
    {
        public double Top { get; set; }
        public double Left { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public bool Maximized { get; set; }
        public string DeviceName { get; set; }
    }
}
