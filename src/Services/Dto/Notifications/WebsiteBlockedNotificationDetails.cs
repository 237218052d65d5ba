namespace PelvaZo.Services.Dto.Notifications
{
    /// <summary>
    /// A blocked connection; Direction is true for outbound, and ThreatCategory holds a
    /// MWACThreatCategory value.
    /// </summary>
    public class WebsiteBlockedNotificationDetails
    {
        public string Domain { get; set; }
        public string IpAddress { get; set; }
        public int Port { get; set; }
        public bool Direction { get; set; }
        public string ProcessPath { get; set; }
        public int ThreatCategory { get; set; }
    }
}
