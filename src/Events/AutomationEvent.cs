/*
 * Prism event through which AutomationCommand objects are published to subscribers.
 */
using PelvaZo.Automation;
using Prism.Events;

namespace PelvaZo.Events
{
    public class AutomationEvent : PubSubEvent<AutomationCommand>
    {
    }
}
