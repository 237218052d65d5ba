/*
 * Prism event whose subscribers receive CheckForUpdatesOptions with each publish.
 */
using PelvaZo.Core.Models;
using Prism.Events;

namespace PelvaZo.Core.Events
{
    public class CheckForUpdatesEvent : PubSubEvent<CheckForUpdatesOptions>
    {
    }
}
