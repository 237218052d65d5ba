/*
 * Payload-free Prism event, the closing counterpart of DisplaySecondaryModalEvent.
 */
using Prism.Events;

namespace PelvaZo.Events
{
    public class CloseSecondaryModalEvent : PubSubEvent
    {
    }
}
