/*
 * Payload pairing a secondary modal type with the Prism navigation parameters for opening it.
 */
using PelvaZo.Core.Interfaces;

using Prism.Regions;

namespace PelvaZo.Interfaces
{
    public interface ISecondaryModalEventPayload
    {
        Enums.Enums.SecondaryModalType ModalType { get; }
        NavigationParameters NavigationParameters { get; }
    }
}
