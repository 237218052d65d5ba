/*
 * Code-behind of the scan-new-downloads notification view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ScanNewDownloadsNotificationView : UserControl
    {
        public ScanNewDownloadsNotificationView()
        {
            InitializeComponent();
        }
    }
}
