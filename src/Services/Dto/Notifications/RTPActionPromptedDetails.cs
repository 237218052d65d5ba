namespace PelvaZo.Services.Dto.Notifications
{
    /// <summary>
    /// A detection waiting for the user's choice; the reply goes back with MessageId.
    /// </summary>
    public class RTPActionPromptedDetails
    {
        public int MessageId { get; set; }
        public string ThreatName { get; set; }
        public string ObjectName { get; set; }
    }
}
