using Prism.Events;

namespace PelvaZo.Events
{
    /// <summary>True while the scanner should show the threats page.</summary>
    public class ShowThreatsPageChanged : PubSubEvent<bool>
    {
    }
}
