/*
 * Payload pairing a primary modal type with the Prism navigation parameters that modal is opened
 * with.
 */
using PelvaZo.Core.Interfaces;
using PelvaZo.Enums;

using Prism.Regions;

namespace PelvaZo.Interfaces
{
    public interface IPrimaryModalEventPayload
    {
        Enums.Enums.PrimaryModalType ModalType { get; }
        NavigationParameters NavigationParameters { get; }
    }
}
