/*
 * Payload-free Prism event, the closing counterpart of DisplayTertiaryModalEvent.
 */
using Prism.Events;

namespace PelvaZo.Events
{
    public class CloseTertiaryModalEvent : PubSubEvent
    {
    }
}
