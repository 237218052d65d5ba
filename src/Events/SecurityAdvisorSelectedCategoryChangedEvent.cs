/*
 * Prism event carrying the MonitoredCategory selected in the security advisor.
 */
using Prism.Events;
using static PelvaZo.Core.SecurityAdvisorEnums;

namespace PelvaZo.Events
{
    public class SecurityAdvisorSelectedCategoryChangedEvent : PubSubEvent<MonitoredCategory>
    {
    }
}
