/*
 * Code-behind of the scan reminder notification view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ScanReminderNotificationView : UserControl
    {
        public ScanReminderNotificationView()
        {
            InitializeComponent();
        }
    }
}
