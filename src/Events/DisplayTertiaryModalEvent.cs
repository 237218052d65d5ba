/*
 * Prism event naming the tertiary modal to show. The Publish extension wraps a TertiaryModalType
 * and optional parameters in a get-only TertiaryModalEventPayload. Subscribers receive that
 * payload as ITertiaryModalEventPayload.
 */
using PelvaZo.Interfaces;
using Prism.Events;
using Prism.Regions;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Events
{
    public class DisplayTertiaryModalEvent : PubSubEvent<ITertiaryModalEventPayload>
    {
    }

    public class TertiaryModalEventPayload : ITertiaryModalEventPayload
    {
        public TertiaryModalEventPayload(TertiaryModalType modalType, NavigationParameters navigationParameters)
        {
            ModalType = modalType;
            NavigationParameters = navigationParameters;
        }

        public TertiaryModalType ModalType { get; }
        public NavigationParameters NavigationParameters { get; }
    }

    public static class DisplayTertiaryModalEventExtensions
    {
        public static void Publish(this DisplayTertiaryModalEvent displayTertiaryModalEvent, TertiaryModalType modalType,
            NavigationParameters navigationParameters = null)
        {
            // The instance Publish accepts the payload type, so this call resolves to it rather
            // than back to this extension.
            displayTertiaryModalEvent.Publish(new TertiaryModalEventPayload(modalType, navigationParameters));
        }
    }
}
