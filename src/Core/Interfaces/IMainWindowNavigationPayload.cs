/*
 * Open-request payload: the reason for opening plus navigation parameters, which may be null.
 */
using PelvaZo.Core.Enums;
using Prism.Regions;

namespace PelvaZo.Core.Interfaces
{
    public interface IMainWindowNavigationPayload
    {
        OpenReason OpenReason { get; }
        NavigationParameters NavigationParameters { get; }
    }
}
