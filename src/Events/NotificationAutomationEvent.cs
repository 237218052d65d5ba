/*
 * Prism event whose payload is a named tuple of an AutomationCommand and its
 * NotificationAutomationTarget.
 */
using PelvaZo.Automation;
using Prism.Events;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Events
{
    public class NotificationAutomationEvent : PubSubEvent<(AutomationCommand Command, NotificationAutomationTarget Target)>
    {
    }
}
