/*
 * Code-behind of the scan results view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ScanResultsView : UserControl
    {
        public ScanResultsView()
        {
            InitializeComponent();
        }
    }
}
