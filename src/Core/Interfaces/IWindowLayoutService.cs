using PelvaZo.Core.Models;

namespace PelvaZo.Core.Interfaces
{
    public interface IWindowLayoutService
    {
        /// <summary>The stored layout, or null when none (or only part of one) is stored.</summary>
        WindowLayout GetCurrentWindowLayout();
        void SetCurrentWindowLayout(WindowLayout windowLayout);
    }
}
