/*
 * Prism event naming the secondary modal to show. The Publish extension turns a SecondaryModalType
 * and optional parameters into a get-only SecondaryModalEventPayload. Subscribers read that
 * payload through ISecondaryModalEventPayload.
 */
using PelvaZo.Interfaces;
using Prism.Events;
using Prism.Regions;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Events
{
    public class DisplaySecondaryModalEvent : PubSubEvent<ISecondaryModalEventPayload>
    {
    }

    public class SecondaryModalEventPayload : ISecondaryModalEventPayload
    {
        public SecondaryModalEventPayload(SecondaryModalType modalType, NavigationParameters navigationParameters)
        {
            ModalType = modalType;
            NavigationParameters = navigationParameters;
        }

        public SecondaryModalType ModalType { get; }
        public NavigationParameters NavigationParameters { get; }
    }

    public static class DisplaySecondaryModalEventExtensions
    {
        /// <summary>
        /// navigationParameters defaults to null, so subscribers get a null NavigationParameters,
        /// not an empty one, when the caller passes none.
        /// </summary>
        public static void Publish(this DisplaySecondaryModalEvent displaySecondaryModalEvent, SecondaryModalType modalType,
            NavigationParameters navigationParameters = null)
        {
            displaySecondaryModalEvent.Publish(new SecondaryModalEventPayload(modalType, navigationParameters));
        }
    }
}
