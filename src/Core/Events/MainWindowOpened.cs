/*
 * Payload-free Prism event; App handles it on the UI thread.
 */
using Prism.Events;

namespace PelvaZo.Core.Events
{
    public class MainWindowOpened : PubSubEvent
    {
    }
}
