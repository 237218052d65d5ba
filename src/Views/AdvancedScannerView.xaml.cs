/*
 * Code-behind of the advanced scanner view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class AdvancedScannerView : UserControl
    {
        public AdvancedScannerView()
        {
            InitializeComponent();
        }
    }
}
