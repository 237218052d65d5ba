/*
 * Payload-free Prism event paired with DialogOpenedEvent; subscribers receive no dialog details.
 */
using Prism.Events;

namespace PelvaZo.Events.Dialogs
{
    public class DialogClosedEvent : PubSubEvent
    {
    }
}
