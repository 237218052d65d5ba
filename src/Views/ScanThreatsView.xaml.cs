/*
 * Code-behind of the scan threats view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelvaZo.Views
{
    public partial class ScanThreatsView : UserControl
    {
        public ScanThreatsView()
        {
            InitializeComponent();
        }
    }
}
