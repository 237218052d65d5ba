using PelvaZo.Core.Enums;
using PelvaZo.Core.Interfaces;
using PelvaZo.Interfaces;
using Prism.Events;
using Prism.Regions;

namespace PelvaZo.Core.Events
{
    public class MainWindowOpenRequested : PubSubEvent<IMainWindowNavigationPayload>
    {
    }

    /// <summary>Payload that opens the main window on a primary, secondary or tertiary modal.</summary>
    public class MainWindowOpenEventPayload<TModalType> : MainWindowNavigationPayload, IMainWindowOpenEventPayload<TModalType>
    {
        public TModalType ModalType { get; set; }
    }

    public static class MainWindowOpenRequestedExtensions
    {
        public static void Publish(this MainWindowOpenRequested mainWindowOpenRequested, OpenReason openReason)
        {
            mainWindowOpenRequested.Publish(new MainWindowNavigationPayload { OpenReason = openReason });
        }

        /// <summary>
        /// Opens the window on a modal; TModalType is PrimaryModalType, SecondaryModalType or TertiaryModalType.
        /// PrimaryModalType.None opens no modal: the parameters go to the window's own page handling.
        /// </summary>
        public static void Publish<TModalType>(this MainWindowOpenRequested mainWindowOpenRequested, OpenReason openReason,
            TModalType modalType, NavigationParameters navigationParameters = null)
            where TModalType : struct, Enum
        {
            mainWindowOpenRequested.Publish(modalType is PelvaZo.Enums.Enums.PrimaryModalType.None
                ? new MainWindowNavigationPayload { OpenReason = openReason, NavigationParameters = navigationParameters }
                : new MainWindowOpenEventPayload<TModalType> { OpenReason = openReason, ModalType = modalType, NavigationParameters = navigationParameters });
        }
    }
}
