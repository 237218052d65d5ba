namespace PelvaZo.Services.Dto.Notifications
{
    /// <summary>
    /// The single stored row of the notification centre; a new row counts as viewed.
    /// </summary>
    public class NotificationCenterData
    {
        public int Id { get; set; }
        public bool AreNotificationsViewed { get; set; } = true;
    }
}
