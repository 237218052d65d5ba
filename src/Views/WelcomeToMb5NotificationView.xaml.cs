/*
 * A user control that does nothing beyond loading its markup content.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class WelcomeToMb5NotificationView : UserControl
    {
        public WelcomeToMb5NotificationView()
        {
            InitializeComponent();
        }
    }
}
