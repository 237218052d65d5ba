/*
 * Payload-free Prism event; subscribers get no details about which service stopped responding.
 */
using Prism.Events;

namespace PelvaZo.Events
{
    public class ServiceNotRespondingEvent : PubSubEvent
    {
    }
}
