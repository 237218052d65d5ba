using System.Windows.Controls.Primitives;

namespace Draberia.UI.Notification
{
    /// <summary>
    /// The in-app notification popup.
    /// </summary>
    public class NotificationPopup : Popup
    {
    }
}
