/*
 * Payload-free Prism event; subscribers receive no reminder details with it.
 */
using Prism.Events;

namespace PelvaZo.Events
{
    public class ScanReminderEvent : PubSubEvent
    {
    }
}
