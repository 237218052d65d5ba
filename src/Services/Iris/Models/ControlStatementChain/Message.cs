namespace PelvaZo.Services.Iris.Models.ControlStatementChain
{
    /// <summary>An in-app message as sent by the message server.</summary>
    public class Message
    {
        public string Id { get; set; }
        /// <summary>Where the message is shown, e.g. 500000 for a tray notification.</summary>
        public int TargetId { get; set; }
        /// <summary>Name of the view that shows the message.</summary>
        public string Configuration { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
        public string Category { get; set; }
        public string Campaign { get; set; }
        public string Audience { get; set; }
        public string Variant { get; set; }
        public MessageMetadata Metadata { get; set; }
    }
}
