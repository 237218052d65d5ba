/*
 * Code-behind of the scan reports list view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ScanReportsView : UserControl
    {
        public ScanReportsView()
        {
            InitializeComponent();
        }
    }
}
