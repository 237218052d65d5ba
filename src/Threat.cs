namespace PelvaZo
{
    /// <summary>A threat in a history report: its main trace plus the traces linked to it.</summary>
    public class Threat
    {
        public int ThreatID { get; set; }
        public string ThreatName { get; set; }
        public ThreatTrace MainTrace { get; set; }
        public ThreatTrace[] LinkedTraces { get; set; } = Array.Empty<ThreatTrace>();
    }

    /// <summary>One detected object; ExploitData or WebsiteData is set for exploit and web blocks.</summary>
    public class ThreatTrace
    {
        public string ObjectType { get; set; }
        public string ObjectPath { get; set; }
        /// <summary>What was done with the object, e.g. "quarantined".</summary>
        public string ActionTaken { get; set; }
        public ThreatExploitData ExploitData { get; set; }
        public ThreatWebsiteData WebsiteData { get; set; }
    }

    public class ThreatExploitData
    {
        public string AppDisplayName { get; set; }
        public string BlockedFileName { get; set; }
        public string LayerText { get; set; }
        public string ProtectionTechnique { get; set; }
    }

    public class ThreatWebsiteData
    {
        public string Url { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }
        public bool IsInbound { get; set; }
        public Enums.Enums.OBDERIOThreatCategory BlockType { get; set; }
    }
}
