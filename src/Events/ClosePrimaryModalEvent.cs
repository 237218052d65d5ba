/*
 * Payload-free Prism event, the closing counterpart of DisplayPrimaryModalEvent.
 */
using Prism.Events;

namespace PelvaZo.Events
{
    public class ClosePrimaryModalEvent : PubSubEvent
    {
    }
}
