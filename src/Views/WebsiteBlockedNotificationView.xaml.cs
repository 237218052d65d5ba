/*
 * A user control whose code only loads its markup content when constructed.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class WebsiteBlockedNotificationView : UserControl
    {
        public WebsiteBlockedNotificationView()
        {
            InitializeComponent();
        }
    }
}
