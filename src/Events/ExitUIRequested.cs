/*
 * Prism event carrying an ExitCodes value, the process exit code the UI is asked to use.
 */
using Prism.Events;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Events
{
    public class ExitUIRequested : PubSubEvent<ExitCodes>
    {
    }
}
