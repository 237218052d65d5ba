using PelvaZo.Services.Dto.Notifications;

namespace PelvaZo.Services.Interfaces
{
    /// <summary>
    /// Which notifications pop up in the tray (the notification centre keeps them all): unread
    /// ones only; none while tray notifications are turned off, except the prompts that wait for
    /// the user's answer; protection detections only with real-time notifications on; in-app
    /// messages only with promotional messages on; clean scans not when the user hid them.
    /// </summary>
    public class WindowsNotificationsFilterService : IWindowsNotificationsFilterService
    {
        private readonly IPoliciesService _policiesService;
        private readonly IMBSettings _mbSettings;

        public WindowsNotificationsFilterService(IPoliciesService policiesService, IMBSettings mbSettings)
        {
            _policiesService = policiesService;
            _mbSettings = mbSettings;
        }

        public Func<IRawNotification, bool> Filter => MayShow;

        private bool MayShow(IRawNotification notification)
        {
            if (notification == null || notification.IsRead)
            {
                return false;
            }

            if (notification is RtpActionPromptedNotification or MwacActionPromptedNotification)
            {
                return true;
            }

            if (!_policiesService.ShowSystemTrayNotification)
            {
                return false;
            }

            return notification.NotificationType switch
            {
                NotificationType.MalwareBlocked or NotificationType.PupBlocked or NotificationType.PumBlocked or NotificationType.ArwBlocked
                    or NotificationType.ArwStopped or NotificationType.ExploitBlocked or NotificationType.WebsiteBlocked
                    or NotificationType.MWACWebPageBlocked or NotificationType.MWACExploitPageBlocked => _policiesService.ShowRealTimeNotification,
                NotificationType.IrisMessage => _mbSettings.GetModel<NotificationsSettings>().MarketingNotifications,
                NotificationType.Scan => notification is not ScanNotification { HasDetections: false }
                    || !_mbSettings.GetModel<ScanSettings>().ScheduledScansCompleteWithoutThreats,
                _ => true
            };
        }
    }
}
