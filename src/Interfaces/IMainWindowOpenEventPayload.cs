/*
 * Main-window navigation payload that also carries a modal type chosen by the caller.
 */
using PelvaZo.Core.Interfaces;

namespace PelvaZo.Interfaces
{
    public interface IMainWindowOpenEventPayload<TModalType> : IMainWindowNavigationPayload
    {
        TModalType ModalType { get; }
    }
}
