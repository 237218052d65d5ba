/*
 * Prism event carrying the CloseReason given when closing the main window is requested.
 */
using PelvaZo.Core.Enums;
using Prism.Events;

namespace PelvaZo.Events
{
    public class MainWindowCloseRequested : PubSubEvent<CloseReason>
    {
    }
}
