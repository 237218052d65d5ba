/*
 * Payload-free Prism event, the request counterpart of SecurityAdvisorRefreshMyDevicesCompleted.
 */
using Prism.Events;

namespace PelvaZo.Events
{
    public class SecurityAdvisorRefreshMyDevicesRequested : PubSubEvent
    {
    }
}
