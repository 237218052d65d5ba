namespace PelvaZo.Services.Dto
{
    /// <summary>
    /// The stored main-window layout (a single row); a null field means no layout was saved.
    /// </summary>
    public class UiSettings
    {
        public int Id { get; set; }
        public string DeviceName { get; set; }
        public double? WindowTop { get; set; }
        public double? WindowLeft { get; set; }
        public double? WindowWidth { get; set; }
        public double? WindowHeight { get; set; }
        public bool? WindowMaximized { get; set; }
    }
}
