/*
 * Payload-free Prism event; the password itself is never carried to subscribers.
 */
using Prism.Events;

namespace PelvaZo.Events
{
    public class TamperProtectionPasswordSetEvent : PubSubEvent
    {
    }
}
