/*
 * Prism event with no payload; subscribers get only the notification.
 */
using Prism.Events;

namespace PelvaZo.Core.Events
{
    public class SystemTimeChangedEvent : PubSubEvent
    {
    }
}
