/*
 * Payload-free Prism event, paired with NotificationsCenterOpenedEvent; subscribers receive no
 * data.
 */
using Prism.Events;

namespace PelvaZo.Events
{
    public class NotificationsCenterClosedEvent : PubSubEvent
    {
    }
}
