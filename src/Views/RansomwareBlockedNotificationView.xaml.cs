/*
 * Code-behind of the ransomware blocked notification view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class RansomwareBlockedNotificationView : UserControl
    {
        public RansomwareBlockedNotificationView()
        {
            InitializeComponent();
        }
    }
}
