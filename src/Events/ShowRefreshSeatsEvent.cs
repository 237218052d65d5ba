/*
 * Payload-free Prism event; publishing it passes subscribers no seat data.
 */
using Prism.Events;

namespace PelvaZo.Events
{
    public class ShowRefreshSeatsEvent : PubSubEvent
    {
    }
}
