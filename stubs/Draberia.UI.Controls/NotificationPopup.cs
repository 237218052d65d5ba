// Stands in for the maker's Draberia.UI.Controls assembly (not to be had here): a small working
// replacement written from the program's callers.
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
