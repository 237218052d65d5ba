/*
 * Payload-free Prism event, paired with NotificationsCenterClosedEvent; subscribers receive no
 * data.
 */
using Prism.Events;

namespace PelvaZo.Events
{
    public class NotificationsCenterOpenedEvent : PubSubEvent
    {
    }
}
