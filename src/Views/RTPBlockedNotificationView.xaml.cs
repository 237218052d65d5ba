/*
 * Code-behind of the real-time protection blocked notification; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class RTPBlockedNotificationView : UserControl
    {
        public RTPBlockedNotificationView()
        {
            InitializeComponent();
        }
    }
}
