/*
 * Prism event announcing which primary modal to show, with optional navigation parameters. Callers
 * pass a PrimaryModalType to the Publish extension, which wraps it with the parameters in a
 * get-only PrimaryModalEventPayload. Subscribers receive that payload as
 * IPrimaryModalEventPayload.
 */
using PelvaZo.Interfaces;
using Prism.Events;
using Prism.Regions;
using static PelvaZo.Enums.Enums;

namespace PelvaZo.Events
{
    public class DisplayPrimaryModalEvent : PubSubEvent<IPrimaryModalEventPayload>
    {
    }

    public class PrimaryModalEventPayload : IPrimaryModalEventPayload
    {
        public PrimaryModalEventPayload(PrimaryModalType modalType, NavigationParameters navigationParameters)
        {
            ModalType = modalType;
            NavigationParameters = navigationParameters;
        }

        public PrimaryModalType ModalType { get; }
        public NavigationParameters NavigationParameters { get; }
    }
}

// In the root namespace, so that files which name the event by its namespace find it too.
namespace PelvaZo
{
    using PelvaZo.Events;

    public static class DisplayPrimaryModalEventExtensions
    {
        public static void Publish(this DisplayPrimaryModalEvent displayPrimaryModalEvent, PrimaryModalType modalType,
            NavigationParameters navigationParameters = null)
        {
            // The payload argument binds to PubSubEvent's own Publish, because instance methods
            // win over extensions, so this call does not re-enter itself.
            displayPrimaryModalEvent.Publish(new PrimaryModalEventPayload(modalType, navigationParameters));
        }
    }
}
