/*
 * Payload-free Prism event; subscribers learn only that the main window was activated.
 */
using Prism.Events;

namespace PelvaZo.Events
{
    public class MainWindowActivated : PubSubEvent
    {
    }
}
