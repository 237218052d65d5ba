/*
 * Code-behind of the single scan report view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ScanReportView : UserControl
    {
        public ScanReportView()
        {
            InitializeComponent();
        }
    }
}
