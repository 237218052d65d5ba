using PelvaZo.Core.Enums;
using PelvaZo.Core.Interfaces;
using Prism.Regions;

namespace PelvaZo
{
    /// <summary>Payload of MainWindowOpenRequested that carries only navigation parameters.</summary>
    public class MainWindowNavigationPayload : IMainWindowNavigationPayload
    {
        public OpenReason OpenReason { get; set; }
        public NavigationParameters NavigationParameters { get; set; }
    }
}
