namespace PelvaZo.Core.Models
{
    /// <summary>How CheckForUpdatesView opens; with neither flag it starts a new check.</summary>
    public class CheckForUpdatesOptions
    {
        public bool ShowFullyUpdated { get; set; }
        public bool ShowPendingRestart { get; set; }
    }
}
