/*
 * Prism event delivering the list of SecurityAdvisorDevice entries that a device refresh produced.
 */
using PelvaZo.Services.Dto.Models;
using Prism.Events;

namespace PelvaZo.Events
{
    public class SecurityAdvisorRefreshMyDevicesCompleted : PubSubEvent<List<SecurityAdvisorDevice>>
    {
    }
}
