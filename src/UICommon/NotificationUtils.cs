using PelvaZo.Services;
using PelvaZo.Services.Dto;

namespace PelvaZo.UICommon
{
    /// <summary>
    /// Notification texts by type. The keys are Notification{type}Title and
    /// Notification{type}Description, so each NotificationType needs its two strings.
    /// </summary>
    public static class NotificationUtils
    {
        public static string GetTitle(NotificationType type)
        {
            return TranslationService.GetValue($"Notification{type}Title") ?? TranslationService.GetValue("NotificationDefaultTitle");
        }

        public static string GetDescription(NotificationType type)
        {
            return TranslationService.GetValue($"Notification{type}Description") ?? string.Empty;
        }

        /// <summary>
        /// The category appended to a blocked website title, for example "(cryptominer)".
        /// </summary>
        public static string GetMWACThreatCategory(MWACThreatCategory category)
        {
            return TranslationService.GetValue($"MwacCategory{category}") ?? category.ToString();
        }

        /// <summary>
        /// The kind of threat a real-time protection notification names: PUP, PUM or malware.
        /// </summary>
        public static string GetRtpTypeStr(NotificationType type)
        {
            return type switch
            {
                NotificationType.PupBlocked => TranslationService.GetValue("PUPType"),
                NotificationType.PumBlocked => TranslationService.GetValue("PUMType"),
                _ => TranslationService.GetValue("Malware")
            };
        }
    }
}
