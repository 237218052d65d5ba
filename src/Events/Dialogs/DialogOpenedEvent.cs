/*
 * Payload-free Prism event paired with DialogClosedEvent; subscribers receive no dialog details.
 */
using Prism.Events;

namespace PelvaZo.Events.Dialogs
{
    public class DialogOpenedEvent : PubSubEvent
    {
    }
}
