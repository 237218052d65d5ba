/*
 * Prism event carrying the applied Theme; App handles it on the UI thread.
 */
using PelvaZo.Core.Enums;
using Prism.Events;

namespace PelvaZo.Core.Events
{
    public class ThemeChanged : PubSubEvent<Theme>
    {
    }
}
