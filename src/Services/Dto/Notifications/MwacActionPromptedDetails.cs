namespace PelvaZo.Services.Dto.Notifications
{
    /// <summary>
    /// A web threat waiting for the user's choice; the reply goes back with MessageId.
    /// </summary>
    public class MwacActionPromptedDetails
    {
        public int MessageId { get; set; }
        public string ThreatName { get; set; }
        public string ObjectName { get; set; }
    }
}
