/*
 * Payload pairing a tertiary modal type with the Prism navigation parameters for opening it.
 */
using PelvaZo.Core.Interfaces;

using Prism.Regions;

namespace PelvaZo.Interfaces
{
    public interface ITertiaryModalEventPayload
    {
        Enums.Enums.TertiaryModalType ModalType { get; }
        NavigationParameters NavigationParameters { get; }
    }
}
