using Prism.Events;

namespace PelvaZo.Events
{
    /// <summary>Persist false applies the interval to the next reminder only, without storing it.</summary>
    public class ScanNewDownloadsSettingsChangedEvent : PubSubEvent<(bool Enabled, TimeSpan Interval, bool Persist)>
    {
    }
}
