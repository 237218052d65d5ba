namespace PelvaZo.Services.Dto.Notifications
{
    public class SupportToolNotification : RawNotification
    {
        public SupportToolNotification(string rootTelemetry, bool displayWhenUiVisible) : base(rootTelemetry, NotificationType.SupportTool)
        {
            DisplayWhenUiVisible = displayWhenUiVisible;
        }

        public bool DisplayWhenUiVisible { get; set; }
    }
}
