/*
 * Why the main window opens; each open-request payload carries one.
 */
namespace PelvaZo.Core.Enums
{
    public enum OpenReason
    {
        UserAction,
        DeepLink,
        NotifcationAction,
        ExternalProductEvent,
        ErrorOnScan,
        ProtectionWindowOpenedWithAutomation
    }
}
