/*
 * Payload-free Prism event; subscribers must read the changed setting themselves.
 */
using Prism.Events;

namespace PelvaZo.Events
{
    public class SecurityAdvisorNotificationSettingChanged : PubSubEvent
    {
    }
}
